/*
 * Exports the current shape as a presentation archive. MenuSaveAsODP asks for a target path,
 * unpacks an embedded template into a work folder beside the executable, and rewrites its
 * content.xml. The body of the first page is replaced by one custom shape whose enhanced geometry
 * is built from the shared Objs path segments, the Adjs adjustment handles and the Cxns connection
 * sites. These are read together with PathPt, ExtPt, OffPt and the four margins. Handle values
 * become indexed modifiers, and a chain of named equations turns handle movement into moved
 * vertices and glue points, so the path, the equations and the handles must agree on every
 * generated name. The folder is then zipped to the chosen file, while the isMenuSelecting flag is
 * held true and cleared shortly afterwards.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Threading.Tasks;
using System.Windows;
namespace OfficeShapeTool
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Menu click handler declared async void so that the finally block can await a short
        /// delay. Every exit goes through finally, including the early returns and caught
        /// exceptions, so isMenuSelecting is always reset 100 ms later.
        /// </summary>
        async void MenuSaveAsODP(object sender, RoutedEventArgs e)
        {
            try
            {
                // With an empty Header the method leaves before any dialog is shown, and the flag
                // is not raised; finally still runs and sets it to false after the delay.
                if (Header == "") { return; }
                isMenuSelecting = true;
                // The dialog opens in the folder of the current FileName and proposes its base
                // name with "_a" appended. For a FileName of shape.xml the proposal is
                // shape_a.odp.
                string folder = Path.GetDirectoryName(FileName);
                string filename = Path.GetFileNameWithoutExtension(FileName) + "_a";
                string fileext = ".odp";
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.InitialDirectory = folder;
                sfd.FileName = filename + fileext;
                sfd.Filter = "odpファイル(*.odp)|*.odp|すべてのファイル(*.*)|*.*";
                sfd.FilterIndex = 1;
                // ShowDialog returns a nullable bool, so a cancelled or closed dialog (false or
                // null) ends the export before any file is touched.
                if (sfd.ShowDialog() != true) { return; }
                // Despite its name, tempfile is the final output path the user picked, not a
                // temporary file.
                string tempfile = sfd.FileName;

                // temp2フォルダを削除して、新規作成する。
                string temp = Path.Combine(ExeFolder, "temp2");
                // Recursive deletion makes sure the archive built at the end holds only the
                // freshly extracted template plus the rewritten content.xml, with nothing left
                // over from an earlier export.
                if (Directory.Exists(temp))
                {
                    System.IO.Directory.Delete(
                        temp,
                        true
                    );
                }
                System.IO.Directory.CreateDirectory(temp);
                // temp2フォルダにodtを解凍する
                string tempZip = Path.Combine(ExeFolder, "template.dat");
                // The template archive is embedded in the assembly. It is first copied to a real
                // file because ZipFile.ExtractToDirectory takes a path, and the copy is deleted
                // right after extraction.
                using (System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("OfficeShapeTool.Resources.template.dat"))
                using (System.IO.FileStream fileStream = System.IO.File.Create(tempZip))
                {
                    // Both using blocks close before extraction, so the copied archive is fully
                    // written and released when ExtractToDirectory opens it.
                    stream.CopyTo(fileStream);
                }
                // Extracts into the folder that was just emptied and recreated; extraction would
                // fail on files that already exist there.
                ZipFile.ExtractToDirectory(tempZip, temp);
                System.IO.File.Delete(tempZip);

                string tempContent = Path.Combine(temp, "content.xml");
                // Adding a newline after every '>' puts each tag on its own line, so the phase
                // scan can test tags with StartsWith. Any text before a tag stays on that tag's
                // line.
                string[] lines = File.ReadAllText(tempContent).Replace(">", ">\n").Split('\n');
                int phase = 0; // 現在のフェーズ
                string content = "";
                string notes = "";
                // Phase 0 copies everything up to and including the first line that starts with
                // "<draw:page ". Phase 1 discards that page's existing children. From the first
                // "<presentation:notes " line on, phase 2 keeps the rest of the file in notes. The
                // template must contain a notes element after the page, or nothing after the page
                // tag is kept.
                foreach (string line in lines)
                {
                    // Skips the empty strings that Split produces, for example after the final
                    // '>'.
                    if (line.Length == 0) { continue; }
                    switch (phase)
                    {
                        case 0:
                            content += line;
                            if (line.StartsWith("<draw:page ")) { phase = 1; }
                            break;
                        case 1:
                            if (line.StartsWith("<presentation:notes ")) { phase = 2; notes += line; }
                            break;
                        default:
                            notes += line;
                            break;
                    }
                }
                // Maps each handle id to its position in Adjs. Position i is the handle's slot in
                // draw:modifiers ($2i and $2i+1) and the suffix of its adjsite and adjmove
                // equations. A duplicate id makes Add throw, which ends the export in the error
                // dialog.
                Dictionary<int, int> adjsi = new Dictionary<int, int>();
                for (int ni = 0; ni < Adjs.Count; ni++)
                {
                    adjsi.Add(Adjs[ni].id, ni);
                }
                // The viewBox is the path extent plus the margins on both sides, rounded up. For
                // example, PathPt.X of 97.2 with left and right margins of 5 gives pathx 108.
                double pathx = Math.Ceiling(PathPt.X + LeftMergin + RightMergin);
                double pathy = Math.Ceiling(PathPt.Y + TopMergin + BottomMergin);
                double ratio;
                // ratio is the larger of the two extent-to-viewBox ratios, and it scales both
                // width and height, so the shape keeps the viewBox aspect and covers at least
                // ExtPt on both axes. With ExtPt (720000, 360000) and pathx = pathy = 100, the
                // ratios are 7200 and 3600, so ratio is 7200 and width and height are each
                // 7200*100/360 = 2000.
                if (ExtPt.X / pathx > ExtPt.Y / pathy)
                {
                    ratio = ExtPt.X / pathx;
                }
                else
                {
                    ratio = ExtPt.Y / pathy;
                }
                string xml = content + "\n";
                xml += "<draw:custom-shape draw:style-name=\"gr2\" draw:text-style-name=\"P1\" draw:layer=\"layout\" ";
                // Offset and size are divided by 360 and truncated to whole numbers by the long
                // casts.
                xml += "svg:x=\"" + (long)(OffPt.X / 360) + "\" svg:y=\"" + (long)(OffPt.Y / 360) + "\" ";
                xml += "svg:width=\"" + (long)(ratio * pathx / 360) + "\" svg:height=\"" + (long)(ratio * pathy / 360) + "\">\n";
                xml += "<text:p/>\n";
                xml += "<draw:enhanced-geometry draw:type=\"non-primitive\" ";
                // Path coordinates and every equation below are expressed in viewBox units, 0 to
                // pathx across and 0 to pathy down.
                xml += "svg:viewBox=\"0 0 " + (long)pathx + " " + (long)pathy + "\" ";
                string pathX = "";
                string pathY = "";
                xml += "draw:enhanced-path=\"";
                // Builds the enhanced path. Each entry in Objs starts with a move to pt[0] of its
                // first segment, and then every segment adds its own command. Every segment needs
                // pt, ahIdX, ahIdY and adjType entries for indices 0 to 3, because the loop reads
                // all four whatever the segment type.
                for (int ni = 0; ni < Objs.Count; ni++)
                {
                    for (int mi = 0; mi < Objs[ni].spt.Count; mi++)
                    {
                        if (mi == 0) // 移動後の頂点座標(始角)
                        {
                            pathX = GetMerginedPoint(Objs[ni].spt[mi].pt[0].X, 'X');
                            pathY = GetMerginedPoint(Objs[ni].spt[mi].pt[0].Y, 'Y');
                            // A coordinate tied to a handle is written as a reference to a
                            // connsite equation instead of a number. For a polar (TypeAR) point, a
                            // handle on either axis moves both coordinates, so both become
                            // references. The name packs ni in two digits, mi in three and ki in
                            // one (ni 1, mi 12, ki 2 gives ?connsiteX010122). It must match the
                            // equation name built with the same format in the control-point loop
                            // below.
                            if (Objs[ni].spt[mi].ahIdX[0] >= 0 || (Objs[ni].spt[mi].adjType[0] == AdjType.TypeAR && Objs[ni].spt[mi].ahIdY[0] >= 0))
                            {
                                pathX = "?connsiteX" + string.Format("{0:00}{1:000}{2:0}", ni, mi, 0);
                            }
                            if (Objs[ni].spt[mi].ahIdY[0] >= 0 || (Objs[ni].spt[mi].adjType[0] == AdjType.TypeAR && Objs[ni].spt[mi].ahIdX[0] >= 0))
                            {
                                pathY = "?connsiteY" + string.Format("{0:00}{1:000}{2:0}", ni, mi, 0);
                            }
                            xml += "M " + pathX + " " + pathY + " ";
                        }
                        // Only ki 0 to 3 load new coordinates; at ki 4, pathX and pathY still hold
                        // the values of pt[3].
                        for (int ki = 0; ki < 5; ki++)
                        {
                            // 移動後の頂点座標
                            if (ki < 4)
                            {
                                pathX = GetMerginedPoint(Objs[ni].spt[mi].pt[ki].X, 'X');
                                pathY = GetMerginedPoint(Objs[ni].spt[mi].pt[ki].Y, 'Y');
                                if (Objs[ni].spt[mi].ahIdX[ki] >= 0 || (Objs[ni].spt[mi].adjType[ki] == AdjType.TypeAR && Objs[ni].spt[mi].ahIdY[ki] >= 0))
                                {
                                    pathX = "?connsiteX" + string.Format("{0:00}{1:000}{2:0}", ni, mi, ki);
                                }
                                if (Objs[ni].spt[mi].ahIdY[ki] >= 0 || (Objs[ni].spt[mi].adjType[ki] == AdjType.TypeAR && Objs[ni].spt[mi].ahIdX[ki] >= 0))
                                {
                                    pathY = "?connsiteY" + string.Format("{0:00}{1:000}{2:0}", ni, mi, ki);
                                }
                            }
                            // 指定線種のデータを描く
                            switch (Objs[ni].spt[mi].type)
                            {
                                case Type.TypeLine:
                                    // This continue moves on to the next ki of the for loop; it
                                    // does not just leave the switch.
                                    if (ki != 1) { continue; } // 2つ目の制御点以外の場合はスルー
                                    xml += "L " + pathX + " " + pathY + " ";
                                    break;
                                // A cubic Bezier is one C command followed by pt[1], pt[2] and
                                // pt[3]. As with lines, pt[0] is not written here, because the
                                // curve starts from the current pen position left by the previous
                                // command.
                                case Type.TypeBezier:
                                    if (ki == 1) { xml += "C " + pathX + " " + pathY + " "; } // 2つ目の制御点
                                    if (ki >= 2 && ki <= 3) { xml += pathX + " " + pathY + " "; } // 3つ目と4つ目の制御点
                                    break;
                                case Type.TypeClose:
                                    if (ki == 0) { xml += "Z "; } // 始端
                                    break;
                            }
                        }
                    }
                }
                xml += "\" ";
                // Each handle contributes exactly two modifier values, in Adjs order, so handle i
                // owns $2i and $2i+1. TypeOther writes two zeros only so that later handles stay
                // on those indices.
                xml += "draw:modifiers=\"";
                for (int ni = 0; ni < Adjs.Count; ni++)
                {
                    if (Adjs[ni].adjType == AdjType.TypeOther) { xml += "0 0 "; continue; }
                    if (Adjs[ni].adjType == AdjType.TypeX || Adjs[ni].adjType == AdjType.TypeY || Adjs[ni].adjType == AdjType.TypeXY)
                    {
                        xml += GetMerginedPoint(Adjs[ni].initX, 'X') + " ";
                        xml += GetMerginedPoint(Adjs[ni].initY, 'Y') + " ";
                    }
                    // For polar handles, the angle in initX is written as a truncated whole
                    // number, and the radius in initY is converted with the 'R' axis code of
                    // GetMerginedPoint.
                    if (Adjs[ni].adjType == AdjType.TypeA || Adjs[ni].adjType == AdjType.TypeR || Adjs[ni].adjType == AdjType.TypeAR)
                    {
                        xml += ((long)Adjs[ni].initX) + " ";
                        xml += GetMerginedPoint(Adjs[ni].initY, 'R') + " ";
                    }
                }
                xml += "\" ";
                // Adds one glue point per Cxns entry, referencing the connsiteX{ni} and
                // connsiteY{ni} equations defined in the Cxns loop below. An empty Cxns list
                // leaves the attribute empty.
                xml += "draw:glue-points=\"";
                for (int ni = 0; ni < Cxns.Count; ni++)
                {
                    xml += "?connsiteX" + ni + " ?connsiteY" + ni + " ";
                }
                xml += "\">\n";
                // Defines, for each handle, an adjsite equation (its current value on each axis)
                // and an adjmove equation (its offset from the initial value). An axis the handle
                // cannot move gets a constant adjsite. For cartesian handles that axis gets no
                // adjmove at all, so a point may only reference adjmoveX or adjmoveY of a handle
                // that moves on that axis. siteno equals ni, since adjsi maps each id back to its
                // own index.
                for (int ni = 0; ni < Adjs.Count; ni++)
                {
                    if (Adjs[ni].adjType == AdjType.TypeOther) { continue; }
                    string siteno = adjsi[Adjs[ni].id].ToString();
                    int edithandleid = adjsi[Adjs[ni].id] * 2;
                    if (Adjs[ni].adjType == AdjType.TypeX || Adjs[ni].adjType == AdjType.TypeY || Adjs[ni].adjType == AdjType.TypeXY)
                    {
                        if (Adjs[ni].adjType == AdjType.TypeX)
                        {
                            xml += "<draw:equation draw:name=\"adjsiteY" + siteno + "\" draw:formula=\"" + GetMerginedPoint(Adjs[ni].initY, 'Y') + "\"/>\n";
                        }
                        else
                        {
                            // For handle 1 of TypeXY whose initY converts to 40, adjsiteY1 is $3
                            // and adjmoveY1 is ?adjsiteY1 - 40, so dragging the handle to 55
                            // yields an offset of 15.
                            xml += "<draw:equation draw:name=\"adjsiteY" + siteno + "\" draw:formula=\"$" + (edithandleid + 1) + "\"/>\n";
                            xml += "<draw:equation draw:name=\"adjmoveY" + siteno + "\" draw:formula=\"?adjsiteY" + siteno + " - " + GetMerginedPoint(Adjs[ni].initY, 'Y') + "\"/>\n";
                        }
                        if (Adjs[ni].adjType == AdjType.TypeY)
                        {
                            xml += "<draw:equation draw:name=\"adjsiteX" + siteno + "\" draw:formula=\"" + GetMerginedPoint(Adjs[ni].initX, 'X') + "\"/>\n";
                        }
                        else
                        {
                            xml += "<draw:equation draw:name=\"adjsiteX" + siteno + "\" draw:formula=\"$" + edithandleid + "\"/>\n";
                            xml += "<draw:equation draw:name=\"adjmoveX" + siteno + "\" draw:formula=\"?adjsiteX" + siteno + " - " + GetMerginedPoint(Adjs[ni].initX, 'X') + "\"/>\n";
                        }
                    }
                    if (Adjs[ni].adjType == AdjType.TypeA || Adjs[ni].adjType == AdjType.TypeR || Adjs[ni].adjType == AdjType.TypeAR)
                    {
                        if (Adjs[ni].adjType == AdjType.TypeR)
                        {
                            // A radius-only handle pins the angle to initX with a zero move, so
                            // points tied to it keep their angle.
                            xml += "<draw:equation draw:name=\"adjsiteA" + siteno + "\" draw:formula=\"" + ((long)Adjs[ni].initX) + "\"/>\n";
                            xml += "<draw:equation draw:name=\"adjmoveA" + siteno + "\" draw:formula=\"0\"/>\n";
                        }
                        else
                        {
                            xml += "<draw:equation draw:name=\"adjsiteA" + siteno + "\" draw:formula=\"$" + edithandleid + "\"/>\n";
                            xml += "<draw:equation draw:name=\"adjmoveA" + siteno + "\" draw:formula=\"?adjsiteA" + siteno + " - " + ((long)Adjs[ni].initX) + "\"/>\n";
                        }
                        if (Adjs[ni].adjType == AdjType.TypeA)
                        {
                            // An angle-only handle pins the radius to its converted initY with a
                            // zero move, so points tied to it keep their distance from the centre.
                            xml += "<draw:equation draw:name=\"adjsiteR" + siteno + "\" draw:formula=\"" + GetMerginedPoint(Adjs[ni].initY, 'R') + "\"/>\n";
                            xml += "<draw:equation draw:name=\"adjmoveR" + siteno + "\" draw:formula=\"0\"/>\n";
                        }
                        else
                        {
                            xml += "<draw:equation draw:name=\"adjsiteR" + siteno + "\" draw:formula=\"$" + (edithandleid + 1) + "\"/>\n";
                            xml += "<draw:equation draw:name=\"adjmoveR" + siteno + "\" draw:formula=\"?adjsiteR" + siteno + " - " + GetMerginedPoint(Adjs[ni].initY, 'R') + "\"/>\n";
                        }
                    }
                }
                // Each connection site becomes connsiteX{ni} and connsiteY{ni}. Non-polar sites,
                // and polar sites without a handle, add the handle offset scaled by nume/denom to
                // the base point on each axis separately. For example, base X 30 with numeX 1,
                // denomX 2 and an adjmoveX of 20 gives 30 + 10 = 40.
                for (int ni = 0; ni < Cxns.Count; ni++)
                {
                    string suffix = ni.ToString();
                    if (Cxns[ni].adjType != AdjType.TypeAR || (Cxns[ni].ahIdX < 0 && Cxns[ni].ahIdY < 0))
                    {
                        if (Cxns[ni].ahIdX >= 0)
                        {
                            xml += "<draw:equation draw:name=\"adjcalc1X" + suffix
                                + "\" draw:formula=\"?adjmoveX" + adjsi[Cxns[ni].ahIdX]
                                + " * " + Cxns[ni].numeX + " / " + Cxns[ni].denomX
                                + "\"/>\n";
                            xml += "<draw:equation draw:name=\"connsiteX" + suffix
                                + "\" draw:formula=\"" + GetMerginedPoint(Cxns[ni].pt.X, 'X') + " + ?adjcalc1X" + suffix
                                + "\"/>\n";
                        }
                        else
                        {
                            xml += "<draw:equation draw:name=\"connsiteX" + suffix
                                + "\" draw:formula=\"" + GetMerginedPoint(Cxns[ni].pt.X, 'X')
                                + "\"/>\n";
                        }
                        if (Cxns[ni].ahIdY >= 0)
                        {
                            xml += "<draw:equation draw:name=\"adjcalc1Y" + suffix
                                + "\" draw:formula=\"?adjmoveY" + adjsi[Cxns[ni].ahIdY]
                                + " * " + Cxns[ni].numeY + " / " + Cxns[ni].denomY
                                + "\"/>\n";
                            xml += "<draw:equation draw:name=\"connsiteY" + suffix
                                + "\" draw:formula=\"" + GetMerginedPoint(Cxns[ni].pt.Y, 'Y') + " + ?adjcalc1Y" + suffix
                                + "\"/>\n";
                        }
                        else
                        {
                            xml += "<draw:equation draw:name=\"connsiteY" + suffix
                                + "\" draw:formula=\"" + GetMerginedPoint(Cxns[ni].pt.Y, 'Y')
                                + "\"/>\n";
                        }
                    }
                    if (Cxns[ni].adjType == AdjType.TypeAR)
                    {
                        // Polar sites turn about the viewBox centre (pathx/2 and pathy/2,
                        // truncated). The base offset from the centre is turned into an angle in
                        // degrees via atan2 and a distance; the scaled handle moves are added, and
                        // the result is turned back into coordinates. If only one of ahIdX and
                        // ahIdY is set, the other copies it, so angle and radius come from the
                        // same handle. With pathx = pathy = 200 and base (150, 100), the offset is
                        // (50, 0), the angle 0 and the radius 50; an angle move of 90 at ratio 1/1
                        // gives connsite (100, 150).
                        if (Cxns[ni].ahIdX >= 0 || Cxns[ni].ahIdY >= 0)
                        {
                            int ahY = Cxns[ni].ahIdY;
                            int ahX = Cxns[ni].ahIdX;
                            if (ahY < 0) { ahY = ahX; }
                            if (ahX < 0) { ahX = ahY; }
                            xml += "<draw:equation draw:name=\"adjcalc1X" + suffix
                                + "\" draw:formula=\"" + GetMerginedPoint(Cxns[ni].pt.X, 'X') + " - " + (long)(pathx / 2)
                                + "\"/>\n";
                            xml += "<draw:equation draw:name=\"adjcalc1Y" + suffix
                                + "\" draw:formula=\"" + GetMerginedPoint(Cxns[ni].pt.Y, 'Y') + " - " + (long)(pathy / 2)
                                + "\"/>\n";
                            xml += "<draw:equation draw:name=\"adjcalc1A" + suffix
                                + "\" draw:formula=\"atan2(?adjcalc1Y" + suffix + ", ?adjcalc1X" + suffix + ") * 180 / pi\"/>\n";
                            xml += "<draw:equation draw:name=\"adjcalc2A" + suffix
                                + "\" draw:formula=\"?adjmoveA" + adjsi[ahX]
                                + " * " + Cxns[ni].numeX + " / " + Cxns[ni].denomX
                                + "\"/>\n";
                            xml += "<draw:equation draw:name=\"adjcalc3A" + suffix
                                + "\" draw:formula=\"?adjcalc1A" + suffix + " + ?adjcalc2A" + suffix
                                + "\"/>\n";
                            xml += "<draw:equation draw:name=\"adjcalc1R" + suffix
                                + "\" draw:formula=\"sqrt(?adjcalc1X" + suffix + " * ?adjcalc1X" + suffix
                                + " + ?adjcalc1Y" + suffix + " * ?adjcalc1Y" + suffix + ")\"/>\n";
                            xml += "<draw:equation draw:name=\"adjcalc2R" + suffix
                                + "\" draw:formula=\"?adjmoveR" + adjsi[ahY]
                                + " * " + Cxns[ni].numeY + " / " + Cxns[ni].denomY
                                + "\"/>\n";
                            xml += "<draw:equation draw:name=\"adjcalc3R" + suffix
                                + "\" draw:formula=\"?adjcalc1R" + suffix + " + ?adjcalc2R" + suffix
                                + "\"/>\n";
                            xml += "<draw:equation draw:name=\"adjmove2X" + suffix
                                + "\" draw:formula=\"?adjcalc3R" + suffix + " * cos(?adjcalc3A" + suffix + " * pi / 180)\"/>\n";
                            xml += "<draw:equation draw:name=\"adjmove2Y" + suffix
                                + "\" draw:formula=\"?adjcalc3R" + suffix + " * sin(?adjcalc3A" + suffix + " * pi / 180)\"/>\n";
                            xml += "<draw:equation draw:name=\"connsiteX" + suffix
                                + "\" draw:formula=\"" + (long)(pathx / 2) + " + ?adjmove2X" + suffix + "\"/>\n";
                            xml += "<draw:equation draw:name=\"connsiteY" + suffix
                                + "\" draw:formula=\"" + (long)(pathy / 2) + " + ?adjmove2Y" + suffix + "\"/>\n";
                        }
                    }
                }
                // Defines the connsite equations that the path references, one per control point
                // with a handle. TypeXY points shift each handled axis by the scaled adjmove.
                // TypeAR points use the same polar chain as the connection sites above, with
                // adjmoveX and adjmoveY plus the six-digit name as intermediate names.
                for (int ni = 0; ni < Objs.Count; ni++)
                { // 各画像に対して
                    for (int mi = 0; mi < Objs[ni].spt.Count; mi++)
                    { // 形状の切り替わりで分割(形状ごとに頂点数が違うため)
                        for (int ki = 0; ki < 4; ki++)
                        { // 制御点ごとに
                            // Must produce exactly the suffix that the path loop formats from the
                            // same ni, mi and ki, or the path refers to an equation that does not
                            // exist.
                            string cxnpt = String.Format("{0:00}{1:000}{2:0}", ni, mi, ki);
                            if (Objs[ni].spt[mi].adjType[ki] == AdjType.TypeXY)
                            {
                                // Only handled axes get an equation, matching the path loop, which
                                // writes a reference only where ahIdX or ahIdY is non-negative for
                                // TypeXY.
                                if (Objs[ni].spt[mi].ahIdX[ki] >= 0)
                                {
                                    xml += "<draw:equation draw:name=\"adjcalc1X" + cxnpt
                                        + "\" draw:formula=\"?adjmoveX" + adjsi[Objs[ni].spt[mi].ahIdX[ki]]
                                        + " * " + Objs[ni].spt[mi].numeX[ki] + " / " + Objs[ni].spt[mi].denomX[ki]
                                        + "\"/>\n";
                                    xml += "<draw:equation draw:name=\"connsiteX" + cxnpt
                                        + "\" draw:formula=\"" + GetMerginedPoint(Objs[ni].spt[mi].pt[ki].X, 'X') + " + ?adjcalc1X" + cxnpt
                                        + "\"/>\n";
                                }
                                if (Objs[ni].spt[mi].ahIdY[ki] >= 0)
                                {
                                    xml += "<draw:equation draw:name=\"adjcalc1Y" + cxnpt
                                        + "\" draw:formula=\"?adjmoveY" + adjsi[Objs[ni].spt[mi].ahIdY[ki]]
                                        + " * " + Objs[ni].spt[mi].numeY[ki] + " / " + Objs[ni].spt[mi].denomY[ki]
                                        + "\"/>\n";
                                    xml += "<draw:equation draw:name=\"connsiteY" + cxnpt
                                        + "\" draw:formula=\"" + GetMerginedPoint(Objs[ni].spt[mi].pt[ki].Y, 'Y') + " + ?adjcalc1Y" + cxnpt
                                        + "\"/>\n";
                                }
                            }
                            if (Objs[ni].spt[mi].adjType[ki] == AdjType.TypeAR)
                            {
                                if (Objs[ni].spt[mi].ahIdX[ki] >= 0 || Objs[ni].spt[mi].ahIdY[ki] >= 0)
                                {
                                    int ahY = Objs[ni].spt[mi].ahIdY[ki];
                                    int ahX = Objs[ni].spt[mi].ahIdX[ki];
                                    if (ahY < 0) { ahY = ahX; }
                                    if (ahX < 0) { ahX = ahY; }
                                    xml += "<draw:equation draw:name=\"adjcalc1X" + cxnpt
                                        + "\" draw:formula=\"" + GetMerginedPoint(Objs[ni].spt[mi].pt[ki].X, 'X') + " - " + (long)(pathx / 2)
                                        + "\"/>\n";
                                    xml += "<draw:equation draw:name=\"adjcalc1Y" + cxnpt
                                        + "\" draw:formula=\"" + GetMerginedPoint(Objs[ni].spt[mi].pt[ki].Y, 'Y') + " - " + (long)(pathy / 2)
                                        + "\"/>\n";
                                    xml += "<draw:equation draw:name=\"adjcalc1A" + cxnpt
                                        + "\" draw:formula=\"atan2(?adjcalc1Y" + cxnpt + ", ?adjcalc1X" + cxnpt + ") * 180 / pi\"/>\n";
                                    xml += "<draw:equation draw:name=\"adjcalc2A" + cxnpt
                                        + "\" draw:formula=\"?adjmoveA" + adjsi[ahX]
                                        + " * " + Objs[ni].spt[mi].numeX[ki] + " / " + Objs[ni].spt[mi].denomX[ki]
                                        + "\"/>\n";
                                    xml += "<draw:equation draw:name=\"adjcalc3A" + cxnpt
                                        + "\" draw:formula=\"?adjcalc1A" + cxnpt + " + ?adjcalc2A" + cxnpt
                                        + "\"/>\n";
                                    xml += "<draw:equation draw:name=\"adjcalc1R" + cxnpt
                                        + "\" draw:formula=\"sqrt(?adjcalc1X" + cxnpt + " * ?adjcalc1X" + cxnpt
                                        + " + ?adjcalc1Y" + cxnpt + " * ?adjcalc1Y" + cxnpt + ")\"/>\n";
                                    xml += "<draw:equation draw:name=\"adjcalc2R" + cxnpt
                                        + "\" draw:formula=\"?adjmoveR" + adjsi[ahY]
                                        + " * " + Objs[ni].spt[mi].numeY[ki] + " / " + Objs[ni].spt[mi].denomY[ki]
                                        + "\"/>\n";
                                    xml += "<draw:equation draw:name=\"adjcalc3R" + cxnpt
                                        + "\" draw:formula=\"?adjcalc1R" + cxnpt + " + ?adjcalc2R" + cxnpt
                                        + "\"/>\n";
                                    xml += "<draw:equation draw:name=\"adjmoveX" + cxnpt
                                        + "\" draw:formula=\"?adjcalc3R" + cxnpt + " * cos(?adjcalc3A" + cxnpt + " * pi / 180)\"/>\n";
                                    xml += "<draw:equation draw:name=\"adjmoveY" + cxnpt
                                        + "\" draw:formula=\"?adjcalc3R" + cxnpt + " * sin(?adjcalc3A" + cxnpt + " * pi / 180)\"/>\n";
                                    xml += "<draw:equation draw:name=\"connsiteX" + cxnpt
                                        + "\" draw:formula=\"" + (long)(pathx / 2) + " + ?adjmoveX" + cxnpt + "\"/>\n";
                                    xml += "<draw:equation draw:name=\"connsiteY" + cxnpt
                                        + "\" draw:formula=\"" + (long)(pathy / 2) + " + ?adjmoveY" + cxnpt + "\"/>\n";
                                }
                            }
                        }
                    }
                }
                // Writes one draw:handle for each handle that is not TypeOther. A cartesian handle
                // uses its modifier for each axis it moves and the constant adjsite equation for
                // an axis it does not, so a TypeX handle slides only horizontally. Its min and max
                // ranges are converted the same way as the coordinates.
                for (int ni = 0; ni < Adjs.Count; ni++)
                {
                    int edithandleid = adjsi[Adjs[ni].id] * 2;
                    if (Adjs[ni].adjType == AdjType.TypeX || Adjs[ni].adjType == AdjType.TypeY || Adjs[ni].adjType == AdjType.TypeXY)
                    {
                        string handlepointX = "?adjsiteX" + adjsi[Adjs[ni].id];
                        string handlepointY = "?adjsiteY" + adjsi[Adjs[ni].id];
                        if (Adjs[ni].adjType == AdjType.TypeX || Adjs[ni].adjType == AdjType.TypeXY)
                        {
                            handlepointX = "$" + edithandleid;
                        }
                        if (Adjs[ni].adjType == AdjType.TypeY || Adjs[ni].adjType == AdjType.TypeXY)
                        {
                            handlepointY = "$" + (edithandleid + 1);
                        }
                        xml += "<draw:handle draw:handle-position=\"" + handlepointX + " " + handlepointY + "\" ";
                        xml += "draw:handle-range-x-minimum=\"" + GetMerginedPoint(Adjs[ni].minX, 'X') + "\" draw:handle-range-x-maximum=\"" + GetMerginedPoint(Adjs[ni].maxX, 'X') + "\" ";
                        xml += "draw:handle-range-y-minimum=\"" + GetMerginedPoint(Adjs[ni].minY, 'Y') + "\" draw:handle-range-y-maximum=\"" + GetMerginedPoint(Adjs[ni].maxY, 'Y') + "\"";
                        xml += " />\n";
                    }
                    if (Adjs[ni].adjType == AdjType.TypeA || Adjs[ni].adjType == AdjType.TypeR || Adjs[ni].adjType == AdjType.TypeAR)
                    {
                        string handlepointA = "?adjsiteA" + adjsi[Adjs[ni].id];
                        string handlepointR = "?adjsiteR" + adjsi[Adjs[ni].id];
                        if (Adjs[ni].adjType == AdjType.TypeA || Adjs[ni].adjType == AdjType.TypeAR)
                        {
                            handlepointA = "$" + edithandleid;
                        }
                        if (Adjs[ni].adjType == AdjType.TypeR || Adjs[ni].adjType == AdjType.TypeAR)
                        {
                            handlepointR = "$" + (edithandleid + 1);
                        }
                        // Polar handles turn about the same viewBox centre used by the polar
                        // equations. The position lists the radius value first and the angle
                        // second, and only a radius range is written.
                        xml += "<draw:handle draw:handle-polar=\"" + (long)(pathx / 2) + " " + (long)(pathy / 2) + "\" ";
                        xml += "draw:handle-position=\"" + handlepointR + " " + handlepointA + "\" ";
                        xml += "draw:handle-radius-range-minimum=\"" + GetMerginedPoint(Adjs[ni].minY, 'R') + "\" draw:handle-radius-range-maximum=\"" + GetMerginedPoint(Adjs[ni].maxY, 'R') + "\"";
                        xml += " />\n";

                    }
                }
                xml += "</draw:enhanced-geometry>\n";
                xml += "</draw:custom-shape>\n";
                // notes begins with the notes element and carries the rest of the template,
                // including the closing page and document tags, so the shape closes just before
                // it.
                xml += notes;
                xml = xml.Replace("\n", ""); // 改行は利用する予定がないため、すべて削除する
                File.WriteAllText(tempContent, xml);
                // The existing target is deleted first because ZipFile.CreateFromDirectory fails
                // when the destination file already exists.
                if (File.Exists(tempfile)) { File.Delete(tempfile); }
                // Passing false keeps the temp2 folder name out of the entry paths, so content.xml
                // and the other template files sit at the archive root.
                ZipFile.CreateFromDirectory(
                    temp,
                    tempfile,
                    System.IO.Compression.CompressionLevel.Optimal,
                    false
                );
                MessageBox.Show("ファイルへの保存が完了しました", "情報", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Any exception above is reported by its message. This covers file access, archive
                // handling, or a handle id missing from adjsi when a site or point refers to it.
                // temp2 is left in place, and the target may already have been deleted.
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            { // 次に選択した時は再選択できなくなるのでタイミングをずらす
                // The flag stays true for 100 ms after the work ends, and the UI thread is free
                // during the await.
                await Task.Delay(100);
                isMenuSelecting = false;
            }
        }
    }
}
