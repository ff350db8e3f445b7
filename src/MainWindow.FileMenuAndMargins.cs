/*
 * Builds a PowerPoint file from the edited freeform shape, and handles the window's other menu
 * items, the margin step choice and the top-margin buttons. The save handler reads the window's
 * shared state: the handles in Adjs, the connection points in Cxns, the path segments in Objs, the
 * margins, and the Header and Trailer text. From these it builds a DrawingML custom geometry,
 * writes it as slide1.xml in the temp folder beside the executable, and zips that folder into the
 * chosen .pptx. Guides are defined in gdLst, and ahLst, cxnLst and pathLst then refer to them by
 * name, so the names built in each section must match exactly. The margin buttons move TopMergin
 * by MerginUnit, pull stored coordinates back inside the new top edge, and then call ReDraw.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Threading.Tasks;

namespace OfficeShapeTool
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Saves the current shape. It asks for a target path, regenerates slide1.xml in the temp
        /// package folder and zips that folder into the chosen file. Nothing is written while
        /// Header is empty.
        /// </summary>
        private async void MenuItem2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Header == "")
                {
                    return;
                }
                // The flag stays set while the save dialog is open and is cleared in finally. The
                // early return above also passes through finally, so the flag is cleared there as
                // well.
                isMenuSelecting = true;

                // 出力ファイルダイアログ生成

                string tmp_folder = Path.GetDirectoryName(FileName);
                // The suggested name adds "_a" to the open file's base name in the same folder.
                // For example, deck.pptx is offered as deck_a.pptx, so accepting the default does
                // not target the source file.
                string tmp_name = Path.GetFileNameWithoutExtension(FileName) + "_a";
                string tmp_extension = Path.GetExtension(FileName);

                var dialog = new SaveFileDialog();
                dialog.InitialDirectory = tmp_folder;
                dialog.FileName = tmp_name + tmp_extension;
                dialog.Filter = "pptxファイル(*.pptx)|*.pptx|すべてのファイル(*.*)|*.*";
                dialog.FilterIndex = 1;
                if (dialog.ShowDialog() == true)
                {
                    string tmp_path = dialog.FileName;
                    // Only slide1.xml inside this folder is rewritten. Every other file in the
                    // folder goes into the zip unchanged.
                    string temp_folder = Path.Combine(ExeFolder, "temp");
                    string save_name = Path.Combine(temp_folder, @"ppt\slides\slide1.xml");

                    // slide1.xml値生成(ヘッダ部)

                    StringBuilder temp = new StringBuilder();

                    // The <p:spPr> opened below is never closed in this method. Its closing tag
                    // and the rest of the slide come from Trailer, which is appended last.
                    temp.Append(Header + "\n");

                    // These are the path size plus both margins, rounded up to whole units. They
                    // become the width and height of the path's coordinate space, and the divisor
                    // that maps path units onto the shape's w and h. For example, PathPt.X 1000.4
                    // with margins 360 and 0 gives 1361.
                    double mergin_dx = Math.Ceiling(PathPt.X + LeftMergin + RightMergin);
                    double mergin_dy = Math.Ceiling(PathPt.Y + TopMergin + BottomMergin);
                    double magnify;

                    // Taking the larger ratio means magnify·mergin_dx ≥ ExtPt.X and
                    // magnify·mergin_dy ≥ ExtPt.Y. The scaled shape keeps the margined aspect
                    // ratio and matches ExtPt exactly on one axis. For example, ExtPt (1000,500)
                    // with a margined size of 200 by 200 gives ratios 5 and 2.5, so magnify is 5
                    // and the ext becomes 1000 by 1000.
                    if (ExtPt.X / mergin_dx > ExtPt.Y / mergin_dy)
                    {
                        magnify = ExtPt.X / mergin_dx;
                    }
                    else
                    {
                        magnify = ExtPt.Y / mergin_dy;
                    }

                    // Office挿入図形全体の独自座標を算出して<a:custGeom>を出力

                    temp.Append("<p:spPr>\n");
                    temp.Append("<a:xfrm>\n");
                    // The offset is copied from OffPt unchanged, so margins change only the extent
                    // and not the top-left position.
                    temp.Append("<a:off x=\"" + OffPt.X.ToString() + "\" y=\"" + OffPt.Y.ToString() + "\"/>\n");
                    // The cast to long drops any fraction, because cx and cy take whole EMU
                    // values.
                    temp.Append("<a:ext cx=\"" + ((long)(magnify * mergin_dx)).ToString() + "\" cy=\"" + ((long)(magnify * mergin_dy)).ToString() + "\"/>\n");
                    temp.Append("</a:xfrm>\n");
                    temp.Append("<a:custGeom>\n");

                    temp.Append("<a:avLst>\n");

                    // 1. <a:avLst>

                    for (int i = 0; i < Adjs.Count; i++)
                    {
                        // TypeOther entries get no adjust value and no handle. X and XY types
                        // yield adjvalueX{id}, Y and XY yield adjvalueY{id}. Every polar type
                        // yields both adjvalueA{id} (from initX) and adjvalueR{id} (from initY),
                        // so the formulas below can use both names even for TypeA or TypeR.
                        if (Adjs[i].adjType != AdjType.TypeOther)
                        {
                            if (Adjs[i].adjType == AdjType.TypeX
                             || Adjs[i].adjType == AdjType.TypeXY)
                            {
                                // The values are path coordinates as returned by GetMerginedPoint
                                // for the given axis letter. ahLst points back at these names
                                // through gdRefX, gdRefY, gdRefAng and gdRefR, so dragging a
                                // handle in PowerPoint changes exactly these values.
                                temp.Append("<a:gd name=\"adjvalueX" + Adjs[i].id.ToString() + "\" fmla=\"val " + GetMerginedPoint(Adjs[i].initX, 'X') + "\"/>\n");
                            }
                            if (Adjs[i].adjType == AdjType.TypeY
                             || Adjs[i].adjType == AdjType.TypeXY)
                            {
                                temp.Append("<a:gd name=\"adjvalueY" + Adjs[i].id.ToString() + "\" fmla=\"val " + GetMerginedPoint(Adjs[i].initY, 'Y') + "\"/>\n");
                            }
                            if (Adjs[i].adjType == AdjType.TypeA
                             || Adjs[i].adjType == AdjType.TypeR
                             || Adjs[i].adjType == AdjType.TypeAR)
                            {
                                temp.Append("<a:gd name=\"adjvalueA" + Adjs[i].id.ToString() + "\" fmla=\"val " + GetMerginedPoint(Adjs[i].initX, 'A') + "\"/>\n");
                                temp.Append("<a:gd name=\"adjvalueR" + Adjs[i].id.ToString() + "\" fmla=\"val " + GetMerginedPoint(Adjs[i].initY, 'R') + "\"/>\n");
                            }
                        }
                    }

                    temp.Append("</a:avLst>\n");

                    // 2. <a:gdLst>

                    temp.Append("<a:gdLst>\n");

                    for (int i = 0; i < Adjs.Count; i++)
                    {
                        if (Adjs[i].adjType != AdjType.TypeOther)
                        {
                            string adjId = Adjs[i].id.ToString();

                            if (Adjs[i].adjType == AdjType.TypeX
                             || Adjs[i].adjType == AdjType.TypeY
                             || Adjs[i].adjType == AdjType.TypeXY)
                            {
                                // A TypeX handle has no Y value, so its site Y is the fixed initY
                                // scaled from path units to the shape height. For example, initY
                                // 100 with h equal to twice mergin_dy gives 200.
                                if (Adjs[i].adjType == AdjType.TypeX)
                                {
                                    temp.Append("<a:gd name=\"adjsiteY" + adjId + "\" fmla=\"*/ " + GetMerginedPoint(Adjs[i].initY, 'Y') + " h " + mergin_dy.ToString() + "\"/>\n");
                                }
                                else
                                {
                                    // adjemuY clamps the dragged value into [minY,maxY]. adjmoveY
                                    // is how far that value has moved from initY, and linked
                                    // points add this offset. adjsiteY places the handle in shape
                                    // coordinates. For example, initY 100 dragged to 160 with a
                                    // range of 0 to 150 gives adjemuY 150 and adjmoveY 50.
                                    temp.Append("<a:gd name=\"adjemuY" + adjId + "\" fmla=\"pin " + GetMerginedPoint(Adjs[i].minY, 'Y') + " adjvalueY" + adjId + " " + GetMerginedPoint(Adjs[i].maxY, 'Y') + "\"/>\n");
                                    temp.Append("<a:gd name=\"adjmoveY" + adjId + "\" fmla=\"+- 0 adjemuY" + adjId + " " + GetMerginedPoint(Adjs[i].initY, 'Y') + "\"/>");
                                    temp.Append("<a:gd name=\"adjsiteY" + adjId + "\" fmla=\"*/ adjemuY" + adjId + " h " + mergin_dy.ToString() + "\"/>\n");
                                }

                                // The X axis is handled the same way, except that a TypeY handle
                                // keeps X fixed at initX.
                                if (Adjs[i].adjType == AdjType.TypeY)
                                {
                                    temp.Append("<a:gd name=\"adjsiteX" + adjId + "\" fmla=\"*/ " + GetMerginedPoint(Adjs[i].initX, 'X') + " w " + mergin_dx.ToString() + "\"/>\n");
                                }
                                else
                                {
                                    temp.Append("<a:gd name=\"adjemuX" + adjId + "\" fmla=\"pin " + GetMerginedPoint(Adjs[i].minX, 'X') + " adjvalueX" + adjId + " " + GetMerginedPoint(Adjs[i].maxX, 'X') + "\"/>\n");
                                    temp.Append("<a:gd name=\"adjmoveX" + adjId + "\" fmla=\"+- 0 adjemuX" + adjId + " " + GetMerginedPoint(Adjs[i].initX, 'X') + "\"/>");
                                    temp.Append("<a:gd name=\"adjsiteX" + adjId + "\" fmla=\"*/ adjemuX" + adjId + " w " + mergin_dx.ToString() + "\"/>\n");
                                }
                            }

                            if (Adjs[i].adjType == AdjType.TypeA
                             || Adjs[i].adjType == AdjType.TypeR
                             || Adjs[i].adjType == AdjType.TypeAR)
                            {
                                // For polar handles, adjmoveA and adjmoveR are the angle and
                                // radius changes from initX and initY. Each is forced to 0 for the
                                // axis the handle type cannot move.
                                if (Adjs[i].adjType == AdjType.TypeR)
                                {
                                    temp.Append("<a:gd name=\"adjmoveA" + adjId + "\" fmla=\"val 0\"/>");
                                }
                                else
                                {
                                    temp.Append("<a:gd name=\"adjmoveA" + adjId + "\" fmla=\"+- 0 adjvalueA" + adjId + " " + GetMerginedPoint(Adjs[i].initX, 'A') + "\"/>");
                                }
                                if (Adjs[i].adjType == AdjType.TypeA)
                                {
                                    temp.Append("<a:gd name=\"adjmoveR" + adjId + "\" fmla=\"val 0\"/>");
                                }
                                else
                                {
                                    temp.Append("<a:gd name=\"adjmoveR" + adjId + "\" fmla=\"+- 0 adjvalueR" + adjId + " " + GetMerginedPoint(Adjs[i].initY, 'R') + "\"/>");
                                }
                                temp.Append("<a:gd name=\"adjmoveX" + adjId + "\" fmla=\"cos adjvalueR" + adjId + " adjvalueA" + adjId + "\"/>");
                                temp.Append("<a:gd name=\"adjmoveY" + adjId + "\" fmla=\"sin adjvalueR" + adjId + " adjvalueA" + adjId + "\"/>");
                                temp.Append("<a:gd name=\"adjmove2X" + adjId + "\" fmla=\"+- " + ((long)(mergin_dx / 2)).ToString() + " adjmoveX" + adjId + " 0\"/>");
                                temp.Append("<a:gd name=\"adjmove2Y" + adjId + "\" fmla=\"+- " + ((long)(mergin_dy / 2)).ToString() + " adjmoveY" + adjId + " 0\"/>");
                                temp.Append("<a:gd name=\"adjsiteX" + adjId + "\" fmla=\"*/ adjmove2X" + adjId + " w " + mergin_dx.ToString() + "\"/>\n");
                                temp.Append("<a:gd name=\"adjsiteY" + adjId + "\" fmla=\"*/ adjmove2Y" + adjId + " h " + mergin_dy.ToString() + "\"/>\n");
                            }
                        }
                    }

                    // Connection points use their list index as the name suffix. This must match
                    // the connsiteX{i} and connsiteY{i} references written in cxnLst.
                    for (int i = 0; i < Cxns.Count; i++)
                    {
                        var suffix = i.ToString();
                        // Every point except a linked polar one gets its connsite guides here, so
                        // cxnLst never refers to a missing guide.
                        if (Cxns[i].adjType != AdjType.TypeAR
                         || (Cxns[i].ahIdX < 0 && Cxns[i].ahIdY < 0))
                        {
                            // A linked axis follows its handle's adjmoveX scaled by numeX/denomX,
                            // added to the stored point and then scaled to w. For example, a
                            // handle moved 80 with a factor of 1/2 moves the point 40. An unlinked
                            // axis (negative id) sits fixed at pt.
                            if (Cxns[i].ahIdX >= 0)
                            {
                                temp.Append("<a:gd name=\"adjcalc1X" + suffix + "\" fmla=\"*/ adjmoveX" + Cxns[i].ahIdX + " " + Cxns[i].numeX + " " + Cxns[i].denomX + "\"/>\n");
                                temp.Append("<a:gd name=\"adjcalc2X" + suffix + "\" fmla=\"+- " + GetMerginedPoint(Cxns[i].pt.X, 'X') + " adjcalc1X" + suffix + " 0\"/>\n");
                                temp.Append("<a:gd name=\"connsiteX" + suffix + "\" fmla=\"*/ adjcalc2X" + suffix + " w " + mergin_dx.ToString() + "\"/>\n");
                            }
                            else
                            {
                                temp.Append("<a:gd name=\"connsiteX" + suffix + "\" fmla=\"*/ " + GetMerginedPoint(Cxns[i].pt.X, 'X') + " w " + mergin_dx.ToString() + "\"/>\n");
                            }
                            if (Cxns[i].ahIdY >= 0)
                            {
                                temp.Append("<a:gd name=\"adjcalc1Y" + suffix + "\" fmla=\"*/ adjmoveY" + Cxns[i].ahIdY + " " + Cxns[i].numeY + " " + Cxns[i].denomY + "\"/>\n");
                                temp.Append("<a:gd name=\"adjcalc2Y" + suffix + "\" fmla=\"+- " + GetMerginedPoint(Cxns[i].pt.Y, 'Y') + " adjcalc1Y" + suffix + " 0\"/>\n");
                                temp.Append("<a:gd name=\"connsiteY" + suffix + "\" fmla=\"*/ adjcalc2Y" + suffix + " h " + mergin_dy.ToString() + "\"/>\n");
                            }
                            else
                            {
                                temp.Append("<a:gd name=\"connsiteY" + suffix + "\" fmla=\"*/ " + GetMerginedPoint(Cxns[i].pt.Y, 'Y') + " h " + mergin_dy.ToString() + "\"/>\n");
                            }

                        }
                        if (Cxns[i].adjType == AdjType.TypeAR)
                        {
                            // This polar-linked point rotates and stretches around the path
                            // center. If only one of the two ids is set, it is copied to the
                            // other, so both angle and radius follow the same handle.
                            if (Cxns[i].ahIdX >= 0 || Cxns[i].ahIdY >= 0)
                            {
                                var ahIdA = Cxns[i].ahIdX;
                                var ahIdR = Cxns[i].ahIdY;
                                if (ahIdA < 0 && ahIdR >= 0)
                                {
                                    ahIdA = ahIdR;
                                }
                                if (ahIdR < 0 && ahIdA >= 0)
                                {
                                    ahIdR = ahIdA;
                                }
                                // adjcalc1X and adjcalc1Y are the point relative to the center,
                                // and adjcalc1A and adjcalc1R are its angle and distance. The
                                // handle's angle and radius changes are scaled by numeX/denomX and
                                // numeY/denomY and added. cos and sin then turn the result back
                                // into x and y, and half the size is added back before scaling to
                                // w and h.
                                temp.Append("<a:gd name=\"adjcalc1X" + suffix + "\" fmla=\"+- 0 " + GetMerginedPoint(Cxns[i].pt.X, 'X') + " " + ((long)(mergin_dx / 2)).ToString() + "\"/>\n");
                                temp.Append("<a:gd name=\"adjcalc1Y" + suffix + "\" fmla=\"+- 0 " + GetMerginedPoint(Cxns[i].pt.Y, 'Y') + " " + ((long)(mergin_dy / 2)).ToString() + "\"/>\n");
                                temp.Append("<a:gd name=\"adjcalc1A" + suffix + "\" fmla=\"at2 adjcalc1X" + suffix + " adjcalc1Y" + suffix + "\"/>\n");
                                temp.Append("<a:gd name=\"adjcalc2A" + suffix + "\" fmla=\"*/ adjmoveA" + ahIdA + " " + Cxns[i].numeX + " " + Cxns[i].denomX + "\"/>\n");
                                temp.Append("<a:gd name=\"adjcalc3A" + suffix + "\" fmla=\"+- adjcalc1A" + suffix + " adjcalc2A" + suffix + " 0\"/>\n");
                                temp.Append("<a:gd name=\"adjcalc1R" + suffix + "\" fmla=\"mod adjcalc1X" + suffix + " adjcalc1Y" + suffix + " 0\"/>\n");
                                temp.Append("<a:gd name=\"adjcalc2R" + suffix + "\" fmla=\"*/ adjmoveR" + ahIdR + " " + Cxns[i].numeY + " " + Cxns[i].denomY + "\"/>\n");
                                temp.Append("<a:gd name=\"adjcalc3R" + suffix + "\" fmla=\"+- adjcalc1R" + suffix + " adjcalc2R" + suffix + " 0\"/>\n");
                                temp.Append("<a:gd name=\"adjmovePX" + suffix + "\" fmla=\"cos adjcalc3R" + suffix + " adjcalc3A" + suffix + "\"/>\n");
                                temp.Append("<a:gd name=\"adjmovePY" + suffix + "\" fmla=\"sin adjcalc3R" + suffix + " adjcalc3A" + suffix + "\"/>\n");
                                temp.Append("<a:gd name=\"adjcalcPX" + suffix + "\" fmla=\"+- " + ((long)(mergin_dx / 2)).ToString() + " adjmovePX" + suffix + " 0\"/>\n");
                                temp.Append("<a:gd name=\"adjcalcPY" + suffix + "\" fmla=\"+- " + ((long)(mergin_dy / 2)).ToString() + " adjmovePY" + suffix + " 0\"/>\n");
                                temp.Append("<a:gd name=\"connsiteX" + suffix + "\" fmla=\"*/ adjcalcPX" + suffix + " w " + mergin_dx.ToString() + "\"/>\n");
                                temp.Append("<a:gd name=\"connsiteY" + suffix + "\" fmla=\"*/ adjcalcPY" + suffix + " h " + mergin_dy.ToString() + "\"/>\n");
                            }

                        }
                    }

                    // Path points get guides only for TypeXY and TypeAR. Each name uses a
                    // fixed-width suffix: two digits for the object, three for the segment and one
                    // for the point, so i=1, j=12, k=3 gives "010123". Path coordinates are
                    // already in path units (the path's w is mergin_dx), so these connsite values
                    // are not scaled by w/mergin_dx, unlike the connection-point guides.
                    for (int i = 0; i < Objs.Count; i++)
                    {
                        for (int j = 0; j < Objs[i].spt.Count; j++)
                        {
                            for (int k = 0; k < 4; k++)
                            {
                                {
                                    string suffix = String.Format("{0:00}{1:000}{2:0}", i, j, k);
                                    // Only an axis with an id of 0 or more gets a guide, made from
                                    // the handle offset scaled by the point's own factor. An
                                    // unlinked axis gets no guide, and the path writes the literal
                                    // coordinate for it.
                                    if (Objs[i].spt[j].adjType[k] == AdjType.TypeXY)
                                    {
                                        if (Objs[i].spt[j].ahIdX[k] >= 0)
                                        {
                                            temp.Append("<a:gd name=\"adjcalc1X" + suffix + "\" fmla=\"*/ adjmoveX" + Objs[i].spt[j].ahIdX[k] + " " + Objs[i].spt[j].numeX[k] + " " + Objs[i].spt[j].denomX[k] + "\"/>\n");
                                            temp.Append("<a:gd name=\"connsiteX" + suffix + "\" fmla=\"+- " + GetMerginedPoint(Objs[i].spt[j].pt[k].X, 'X') + " adjcalc1X" + suffix + " 0\"/>\n");
                                        }
                                        if (Objs[i].spt[j].ahIdY[k] >= 0)
                                        {
                                            temp.Append("<a:gd name=\"adjcalc1Y" + suffix + "\" fmla=\"*/ adjmoveY" + Objs[i].spt[j].ahIdY[k] + " " + Objs[i].spt[j].numeY[k] + " " + Objs[i].spt[j].denomY[k] + "\"/>\n");
                                            temp.Append("<a:gd name=\"connsiteY" + suffix + "\" fmla=\"+- " + GetMerginedPoint(Objs[i].spt[j].pt[k].Y, 'Y') + " adjcalc1Y" + suffix + " 0\"/>\n");
                                        }
                                    }
                                    // This uses the same polar rotation as the connection points,
                                    // but the result stays in path units. The intermediate
                                    // adjmoveX and adjmoveY names here carry the six-digit suffix.
                                    if (Objs[i].spt[j].adjType[k] == AdjType.TypeAR)
                                    {
                                        if (Objs[i].spt[j].ahIdX[k] >= 0 || Objs[i].spt[j].ahIdY[k] >= 0)
                                        {
                                            var ahIdA = Objs[i].spt[j].ahIdX[k];
                                            var ahIdR = Objs[i].spt[j].ahIdY[k];
                                            if (ahIdA < 0 && ahIdR >= 0)
                                            {
                                                ahIdA = ahIdR;
                                            }
                                            if (ahIdR < 0 && ahIdA >= 0)
                                            {
                                                ahIdR = ahIdA;
                                            }
                                            temp.Append("<a:gd name=\"adjcalc1X" + suffix + "\" fmla=\"+- 0 " + GetMerginedPoint(Objs[i].spt[j].pt[k].X, 'X') + " " + ((long)(mergin_dx / 2)).ToString() + "\"/>\n");
                                            temp.Append("<a:gd name=\"adjcalc1Y" + suffix + "\" fmla=\"+- 0 " + GetMerginedPoint(Objs[i].spt[j].pt[k].Y, 'Y') + " " + ((long)(mergin_dy / 2)).ToString() + "\"/>\n");
                                            temp.Append("<a:gd name=\"adjcalc1A" + suffix + "\" fmla=\"at2 adjcalc1X" + suffix + " adjcalc1Y" + suffix + "\"/>\n");
                                            temp.Append("<a:gd name=\"adjcalc2A" + suffix + "\" fmla=\"*/ adjmoveA" + ahIdA + " " + Objs[i].spt[j].numeX[k] + " " + Objs[i].spt[j].denomX[k] + "\"/>\n");
                                            temp.Append("<a:gd name=\"adjcalc3A" + suffix + "\" fmla=\"+- adjcalc1A" + suffix + " adjcalc2A" + suffix + " 0\"/>\n");
                                            temp.Append("<a:gd name=\"adjcalc1R" + suffix + "\" fmla=\"mod adjcalc1X" + suffix + " adjcalc1Y" + suffix + " 0\"/>\n");
                                            temp.Append("<a:gd name=\"adjcalc2R" + suffix + "\" fmla=\"*/ adjmoveR" + ahIdR + " " + Objs[i].spt[j].numeY[k] + " " + Objs[i].spt[j].denomY[k] + "\"/>\n");
                                            temp.Append("<a:gd name=\"adjcalc3R" + suffix + "\" fmla=\"+- adjcalc1R" + suffix + " adjcalc2R" + suffix + " 0\"/>\n");
                                            temp.Append("<a:gd name=\"adjmoveX" + suffix + "\" fmla=\"cos adjcalc3R" + suffix + " adjcalc3A" + suffix + "\"/>\n");
                                            temp.Append("<a:gd name=\"adjmoveY" + suffix + "\" fmla=\"sin adjcalc3R" + suffix + " adjcalc3A" + suffix + "\"/>\n");
                                            temp.Append("<a:gd name=\"connsiteX" + suffix + "\" fmla=\"+- " + ((long)(mergin_dx / 2)).ToString() + " adjmoveX" + suffix + " 0\"/>\n");
                                            temp.Append("<a:gd name=\"connsiteY" + suffix + "\" fmla=\"+- " + ((long)(mergin_dy / 2)).ToString() + " adjmoveY" + suffix + " 0\"/>\n");
                                        }
                                    }
                                }
                            }
                        }
                    }

                    temp.Append("</a:gdLst>\n");

                    // 3. <a:ahLst>

                    temp.Append("<a:ahLst>\n");

                    // ahstrX and ahstrY collect the optional reference attributes for one handle
                    // and are reset after each handle. Without the reset, one handle's reference
                    // would carry into the next tag. An empty string leaves only its space in the
                    // tag.
                    string ahstrX = "";
                    string ahstrY = "";

                    for (int i = 0; i < Adjs.Count; i++)
                    {
                        if (Adjs[i].adjType != AdjType.TypeOther)
                        {
                            if (Adjs[i].adjType == AdjType.TypeX
                             || Adjs[i].adjType == AdjType.TypeY
                             || Adjs[i].adjType == AdjType.TypeXY)
                            {
                                if (Adjs[i].adjType == AdjType.TypeX
                                 || Adjs[i].adjType == AdjType.TypeXY)
                                {
                                    ahstrX = "gdRefX=\"adjvalueX" + Adjs[i].id.ToString() + "\" minX=\"" + GetMerginedPoint(Adjs[i].minX, 'X') + "\" maxX=\"" + GetMerginedPoint(Adjs[i].maxX, 'X') + "\"";
                                }
                                if (Adjs[i].adjType == AdjType.TypeY
                                 || Adjs[i].adjType == AdjType.TypeXY)
                                {
                                    ahstrY = "gdRefY=\"adjvalueY" + Adjs[i].id.ToString() + "\" minY=\"" + GetMerginedPoint(Adjs[i].minY, 'Y') + "\" maxY=\"" + GetMerginedPoint(Adjs[i].maxY, 'Y') + "\"";
                                }

                                // For a TypeX handle the tag carries only gdRefX, so PowerPoint
                                // moves it horizontally while its pos Y stays at the fixed
                                // adjsiteY. TypeY is the mirror case.
                                temp.Append("<a:ahXY " + ahstrX + " " + ahstrY + ">\n");
                                temp.Append("<a:pos x=\"adjsiteX" + Adjs[i].id.ToString() + "\" y=\"adjsiteY" + Adjs[i].id.ToString() + "\"/>\n");
                                temp.Append("</a:ahXY>\n");
                                ahstrX = "";
                                ahstrY = "";
                            }
                            if (Adjs[i].adjType == AdjType.TypeA
                             || Adjs[i].adjType == AdjType.TypeR
                             || Adjs[i].adjType == AdjType.TypeAR)
                            {
                                // Polar limits come from minX and maxX for the angle and from minY
                                // and maxY for the radius. This matches avLst, where initX is the
                                // angle and initY is the radius.
                                if (Adjs[i].adjType == AdjType.TypeA
                                 || Adjs[i].adjType == AdjType.TypeAR)
                                {
                                    ahstrX = "gdRefAng=\"adjvalueA" + Adjs[i].id.ToString() + "\" minAng=\"" + GetMerginedPoint(Adjs[i].minX, 'A') + "\" maxAng=\"" + GetMerginedPoint(Adjs[i].maxX, 'A') + "\"";
                                }
                                if (Adjs[i].adjType == AdjType.TypeR
                                 || Adjs[i].adjType == AdjType.TypeAR)
                                {
                                    ahstrY = "gdRefR=\"adjvalueR" + Adjs[i].id.ToString() + "\" minR=\"" + GetMerginedPoint(Adjs[i].minY, 'R') + "\" maxR=\"" + GetMerginedPoint(Adjs[i].maxY, 'R') + "\"";
                                }
                                temp.Append("<a:ahPolar " + ahstrX + " " + ahstrY + ">\n");
                                temp.Append("<a:pos x=\"adjsiteX" + Adjs[i].id.ToString() + "\" y=\"adjsiteY" + Adjs[i].id.ToString() + "\"/>\n");
                                temp.Append("</a:ahPolar>\n");
                                ahstrX = "";
                                ahstrY = "";
                            }
                        }
                    }

                    temp.Append("</a:ahLst>\n");

                    // 4. <a:cxnLst>

                    temp.Append("<a:cxnLst>\n");

                    // There is one cxn per connection point, in Cxns order, and ang is copied as
                    // stored. The gdLst loop above defines a connsite pair for every index used
                    // here.
                    for (int i = 0; i < Cxns.Count; i++)
                    {
                        temp.Append("<a:cxn ang=\"" + Cxns[i].ang + "\">\n");
                        temp.Append("<a:pos x=\"connsiteX" + i.ToString() + "\" y=\"connsiteY" + i.ToString() + "\"/>\n");
                        temp.Append("</a:cxn>\n");
                    }

                    temp.Append("</a:cxnLst>\n");

                    // 5. <a:rect l="l" t="t" r="r" b="b"/>
                    // 6. <a:pathLst>

                    temp.Append("<a:rect l=\"l\" t=\"t\" r=\"r\" b=\"b\"/>\n");
                    temp.Append("<a:pathLst>\n");
                    // The path's own coordinate space is mergin_dx by mergin_dy, so the literal
                    // points and the path guides above are drawn in it. PowerPoint then stretches
                    // them to the ext written in xfrm.
                    temp.Append("<a:path w=\"" + mergin_dx.ToString() + "\" h=\"" + mergin_dy.ToString() + "\">\n");

                    string x = "";
                    string y = "";

                    // Each object becomes its own subpath inside the single path element. Its
                    // first segment opens with a moveTo at pt[0], then each segment writes its
                    // points according to its type.
                    for (int i = 0; i < Objs.Count; i++)
                    {
                        for (int j = 0; j < Objs[i].spt.Count; j++)
                        {
                            if (j == 0)
                            {
                                x = GetMerginedPoint(Objs[i].spt[j].pt[0].X, 'X');
                                y = GetMerginedPoint(Objs[i].spt[j].pt[0].Y, 'Y');

                                // A coordinate uses a guide name instead of a literal when that
                                // axis is linked. For TypeAR it also does so when only the other
                                // axis is linked, because the polar guides always define connsiteX
                                // and connsiteY together.
                                if (Objs[i].spt[j].ahIdX[0] >= 0
                                 || (Objs[i].spt[j].adjType[0] == AdjType.TypeAR && Objs[i].spt[j].ahIdY[0] >= 0))
                                {
                                    x = "connsiteX" + String.Format("{0:00}{1:000}{2:0}", i, j, 0);
                                }
                                if (Objs[i].spt[j].ahIdY[0] >= 0
                                 || (Objs[i].spt[j].adjType[0] == AdjType.TypeAR && Objs[i].spt[j].ahIdX[0] >= 0))
                                {
                                    y = "connsiteY" + String.Format("{0:00}{1:000}{2:0}", i, j, 0);
                                }

                                temp.Append("<a:moveTo>\n");
                                temp.Append("<a:pt x=\"" + x + "\" y=\"" + y + "\"/>\n");
                                temp.Append("</a:moveTo>\n");
                            }

                            // k runs to 4 although only pt[0] to pt[3] exist. The extra pass
                            // writes only closing tags, and x and y keep their k=3 values. pt[0]
                            // is written only by an object's first moveTo: lines use pt[1] as the
                            // end point, and Béziers use pt[1] to pt[3] as two control points and
                            // the end.
                            for (int k = 0; k < 5; k++)
                            {
                                if (k < 4)
                                {
                                    x = GetMerginedPoint(Objs[i].spt[j].pt[k].X, 'X');
                                    y = GetMerginedPoint(Objs[i].spt[j].pt[k].Y, 'Y');

                                    if (Objs[i].spt[j].ahIdX[k] >= 0
                                     || (Objs[i].spt[j].adjType[k] == AdjType.TypeAR && Objs[i].spt[j].ahIdY[k] >= 0))
                                    {
                                        x = "connsiteX" + String.Format("{0:00}{1:000}{2:0}", i, j, k);
                                    }
                                    if (Objs[i].spt[j].ahIdY[k] >= 0
                                     || (Objs[i].spt[j].adjType[k] == AdjType.TypeAR && Objs[i].spt[j].ahIdX[k] >= 0))
                                    {
                                        y = "connsiteY" + String.Format("{0:00}{1:000}{2:0}", i, j, k);
                                    }
                                }
                                switch (Objs[i].spt[j].type)
                                {
                                    case Type.TypeLine:
                                        if (k == 0)
                                        {
                                            temp.Append("<a:lnTo>\n");
                                        }
                                        if (k == 1)
                                        {
                                            temp.Append("<a:pt x=\"" + x + "\" y=\"" + y + "\"/>\n");
                                        }
                                        if (k == 4)
                                        {
                                            temp.Append("</a:lnTo>\n");
                                        }
                                        break;

                                    case Type.TypeBezier:
                                        if (k == 0)
                                        {
                                            temp.Append("<a:cubicBezTo>\n");
                                        }
                                        if (k >= 1 && k <= 3)
                                        {
                                            temp.Append("<a:pt x=\"" + x + "\" y=\"" + y + "\"/>\n");
                                        }
                                        if (k == 4)
                                        {
                                            temp.Append("</a:cubicBezTo>\n");
                                        }
                                        break;

                                    // A close segment writes its element once at k=0 and ignores
                                    // its points.
                                    case Type.TypeClose:
                                        if (k == 0)
                                        {
                                            temp.Append("<a:close/>\n");
                                        }
                                        break;

                                    default:
                                        break;
                                }
                            }
                        }
                    }

                    // 7. </a:pathLst>
                    // 8. </a:custGeom>

                    temp.Append("</a:path>\n");
                    temp.Append("</a:pathLst>\n");
                    temp.Append("</a:custGeom>\n");

                    // slide1.xml値生成(フッタ部)

                    temp.Append(Trailer);

                    // 改行を消す(メモ帳対策)

                    string save_data = temp.ToString().Replace("\n", "");

                    // slide1.xmlを上書き保存

                    File.WriteAllText(save_name, save_data);

                    // 以前のpptxファイルが存在した場合は削除

                    if (File.Exists(tmp_path))
                    {
                        // The existing target is deleted first because ZipFile.CreateFromDirectory
                        // throws if the destination file already exists. Passing false for
                        // includeBaseDirectory puts the folder's contents at the archive root
                        // rather than under a folder named temp.
                        File.Delete(tmp_path);
                    }

                    // templeフォルダのファイルからpptxファイルを新規作成し保存

                    ZipFile.CreateFromDirectory(temp_folder, tmp_path, CompressionLevel.Optimal, false);
                    MessageBox.Show("ファイルへの保存が完了しました", "情報", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the dialog, the write, the delete or the zip lands here as a
                // message box. A failure after File.WriteAllText leaves the new slide1.xml in the
                // temp folder.
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // This short delay is the only await in the handler. isMenuSelecting therefore
                // stays true for about 100 ms after the rest of the handler has finished.
                await Task.Delay(100);
                isMenuSelecting = false;
            }
        }

        /// <summary>
        /// Opens the info dialog without blocking, using Show rather than ShowDialog. Its Owner is
        /// this window, so WPF keeps it above this window and closes it along with it.
        /// </summary>
        private async void MenuItem4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new InfoDialog();
                dialog.Owner = this;
                dialog.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                await Task.Delay(100);
                // The flag is cleared here after the same 100 ms delay, even though this handler
                // never sets it.
                isMenuSelecting = false;
            }
        }

        private async void MenuItem3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception raised while the window is closing is shown below instead of
                // escaping the async void handler.
                App.Current.MainWindow.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                await Task.Delay(100);
                isMenuSelecting = false;
            }
        }

        private void RadioButtonY1_Checked(object sender, RoutedEventArgs e)
        {
            // MerginUnit is the amount each margin button adds or removes. The three choices are
            // each ten times the previous one.
            MerginUnit = 360.0;
        }

        private void RadioButtonY2_Checked(object sender, RoutedEventArgs e)
        {
            MerginUnit = 3600.0;
        }

        private void RadioButtonY3_Checked(object sender, RoutedEventArgs e)
        {
            MerginUnit = 36000.0;
        }

        /// <summary>
        /// Shrinks the top margin by one step, then pulls stored values above the new top edge back
        /// onto it and redraws.
        /// </summary>
        private void ButtonTopDec1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 未処理

                if (MaxObjId < 0)
                {
                    return;
                }

                // 排他処理

                if (BackgroundImage != null)
                {
                    return;

                }

                // The margin cannot drop below zero. For example, 200 with a step of 360 becomes
                // 0, not −160.
                TopMergin -= MerginUnit;
                if (TopMergin < 0.0)
                {
                    TopMergin = 0.0;
                }

                // In unmargined coordinates the top edge of the margined area is −TopMergin.
                // Cartesian initY values above it are moved down onto it; for example, a margin
                // going from 720 to 360 turns initY −500 into −360. minY and maxY are clamped only
                // when CheckBoxA3 is unchecked; a null (indeterminate) state also skips them,
                // since it does not equal false.
                for (int i = 0; i < Adjs.Count; i++)
                {
                    if (Adjs[i].adjType == AdjType.TypeX
                     || Adjs[i].adjType == AdjType.TypeY
                     || Adjs[i].adjType == AdjType.TypeXY)
                    {
                        if (Adjs[i].initY < -TopMergin)
                        {
                            Adjs[i].initY = -TopMergin;
                        }
                        if (CheckBoxA3.IsChecked == false)
                        {
                            if (Adjs[i].minY < -TopMergin)
                            {
                                Adjs[i].minY = -TopMergin;
                            }
                            if (Adjs[i].maxY < -TopMergin)
                            {
                                Adjs[i].maxY = -TopMergin;
                            }
                        }
                    }
                    else
                    {
                        // Every other type, TypeOther included, has its radius initY capped at
                        // half the diagonal of the margined path. For example, 300 by 400 gives a
                        // cap of 250. These sizes are not rounded up the way the save handler
                        // rounds them.
                        var X = PathPt.X + LeftMergin + RightMergin;
                        var Y = PathPt.Y + TopMergin + BottomMergin;
                        var maxR = Math.Sqrt(X * X + Y * Y) / 2.0;
                        if (CheckBoxA3.IsChecked == false)
                        {
                            if (Adjs[i].initY > maxR)
                            {
                                Adjs[i].initY = maxR;
                            }
                        }
                    }
                }

                // Connection points are clamped whatever the CheckBoxA3 state. Points in Objs are
                // not changed here.
                for (int i = 0; i < Cxns.Count; i++)
                {
                    if (Cxns[i].pt.Y < -TopMergin)
                    {
                        Cxns[i].pt.Y = -TopMergin;
                    }
                }

                // Redraws so the canvas shows the new margin and any clamped values.
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Grows the top margin by one step. No clamping is needed, because raising the margin only
        /// moves the top edge outward.
        /// </summary>
        private void ButtonTopInc1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 未処理

                if (MaxObjId < 0)
                {
                    return;
                }

                // 排他処理

                if (BackgroundImage != null)
                {
                    return;

                }

                TopMergin += MerginUnit;

                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
