/*
 * Drives the handle-binding panel of the main window. It loads the selected adjust handle's values
 * into the B-tab sliders. For the handle picked in ListBoxT1, it sorts connection points (Cxns)
 * and path points (Objs) into a free list (ListBoxT2, ListBoxT4) and a bound list (ListBoxT3,
 * ListBoxT5). It moves points between those lists, recolouring their canvas markers with DrawRect,
 * and edits per-point ratios through RatioDialog. All handlers share the Adjs, Cxns and Objs
 * collections and the LineX/LineY guide lines. ShowSelectedHandleT must fill the four lists before
 * the add, release and double-click handlers have anything to act on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using TextBox = System.Windows.Controls.TextBox;

namespace OfficeShapeTool
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Copies the handle chosen in ListBoxB1 into the B-tab sliders, text boxes and mode check
        /// boxes, then redraws. Exceptions are rethrown to the caller instead of being shown here.
        /// </summary>
        public void ShowSelectedHandleB()
        {
            try
            {
                // With nothing selected, only the canvas is refreshed and the controls keep their
                // previous values.
                if (ListBoxB1.SelectedItem == null)
                {
                    ReDraw();
                    return;
                }

                double adjX = 0;
                double adjMinX = 0;
                double adjMaxX = 0;
                double adjY = 0;
                double adjMinY = 0;
                double adjMaxY = 0;
                bool angleMode = false;
                bool radiusMode = false;

                // List entries are handle ids, so the text must parse as an int or FormatException
                // is thrown.
                int selId = int.Parse(ListBoxB1.SelectedItem.ToString());
                // The first handle whose id matches wins. If none matches, every value stays 0 and
                // both check boxes end up unchecked.
                foreach (SpAdjs adj in Adjs)
                {
                    if (selId == adj.id)
                    {
                        adjX = adj.initX;
                        adjMinX = adj.minX;
                        adjMaxX = adj.maxX;
                        adjY = adj.initY;
                        adjMinY = adj.minY;
                        adjMaxY = adj.maxY;
                        // TypeAR counts as both angle and radius, so it sets both flags.
                        if (adj.adjType == AdjType.TypeA || adj.adjType == AdjType.TypeAR)
                        {
                            angleMode = true;
                        }
                        if (adj.adjType == AdjType.TypeR || adj.adjType == AdjType.TypeAR)
                        {
                            radiusMode = true;
                        }
                        break;
                    }
                }

                // The drawing area is the path extent plus the margins on each side.
                double w = PathPt.X + LeftMergin + RightMergin;
                double h = PathPt.Y + TopMergin + BottomMergin;
                // l is half the diagonal of that area and is the unit for the Y values below. For
                // example, w=300 and h=400 give a diagonal of 500, so l=250.
                double l = Math.Sqrt(w * w + h * h) / 2;

                // adjval値のX座標
                SliderB1.Value = 10 * adjX;
                // The slider stores tenths, so the text divides by 10 again: adjX=12.34 gives
                // slider 123.4 and text "12.3". Because a WPF slider coerces Value into its
                // Minimum..Maximum range, the text shows the value after any clamping.
                TextBoxB1.Text = string.Format("{0:##0.0}", SliderB1.Value / 10);

                // 調整ハンドル位置のXY座標
                SliderB4.Value = 1000 * adjY / l;
                // The Y sliders hold tenths of a percent of l, so the text is a percentage. With
                // l=250 and adjY=50, the slider gets 200 and the text reads "20.0".
                TextBoxB4.Text = string.Format("{0:##0.0}", SliderB4.Value / 10);
                SliderB5.Value = 1000 * adjMinY / l;
                TextBoxB5.Text = string.Format("{0:##0.0}", SliderB5.Value / 10);
                SliderB6.Value = 1000 * adjMaxY / l;
                TextBoxB6.Text = string.Format("{0:##0.0}", SliderB6.Value / 10);
                // These reflect the angleMode and radiusMode flags worked out in the loop above.
                CheckBoxB1.IsChecked = angleMode;
                CheckBoxB2.IsChecked = radiusMode;

                // Redraws after every control is set, so the canvas matches the new values.
                ReDraw();
            }
            catch
            {
                // Rethrows unchanged, so callers such as ListBoxT1_SelectionChanged report the
                // error.
                throw;
            }
        }

        // XY調整値ハンドル一覧選択変更イベント
        private void ListBoxT2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared list raises SelectionChanged with no selection, which must not move the
            // guides.
            if (ListBoxT2.SelectedIndex < 0)
                return;

            // If no connection has this id, the guides move to the point of a freshly constructed
            // SpCxns.
            SpCxns cxns = new SpCxns();
            int id = int.Parse(ListBoxT2.SelectedItem.ToString());
            // There is no break, so if ids repeat, the last match in Cxns is used.
            foreach (SpCxns chk in Cxns)
            {
                if (id == chk.id)
                {
                    cxns = chk;
                }
            }
            // Setting both ends of LineX to one X makes a vertical guide, and LineY likewise gives
            // a horizontal one. Together they cross at the chosen connection point in canvas
            // coordinates.
            LineX.X1 = LineX.X2 = GetCanvasX(cxns.pt.X);
            LineY.Y1 = LineY.Y2 = GetCanvasY(cxns.pt.Y);
        }

        // XY調整値ハンドル一覧フォーカス取得イベント
        private void ListBoxT2_GotFocus(object sender, RoutedEventArgs e)
        {
            // Re-centres the guides when the list regains focus, because SelectionChanged does not
            // fire when the selection is unchanged.
            if (ListBoxT2.SelectedIndex < 0)
                return;

            SpCxns cxns = new SpCxns();
            int id = int.Parse(ListBoxT2.SelectedItem.ToString());
            foreach (SpCxns chk in Cxns)
            {
                if (id == chk.id)
                {
                    cxns = chk;
                }
            }
            LineX.X1 = LineX.X2 = GetCanvasX(cxns.pt.X);
            LineY.Y1 = LineY.Y2 = GetCanvasY(cxns.pt.Y);
        }

        // 連携先XY調整値ハンドル一覧選択変更イベント
        private void ListBoxT3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same as the ListBoxT2 handler, but for connections already bound to the current
            // handle.
            if (ListBoxT3.SelectedIndex < 0)
                return;

            SpCxns cxns = new SpCxns();
            int id = int.Parse(ListBoxT3.SelectedItem.ToString());
            foreach (SpCxns chk in Cxns)
            {
                if (id == chk.id)
                {
                    cxns = chk;
                }
            }
            LineX.X1 = LineX.X2 = GetCanvasX(cxns.pt.X);
            LineY.Y1 = LineY.Y2 = GetCanvasY(cxns.pt.Y);
        }

        // 連携先XY調整値ハンドル一覧フォーカス取得イベント
        private void ListBoxT3_GotFocus(object sender, RoutedEventArgs e)
        {
            // Moves the guides to the bound connection when this list gains focus.
            if (ListBoxT3.SelectedIndex < 0)
                return;

            SpCxns cxns = new SpCxns();
            int id = int.Parse(ListBoxT3.SelectedItem.ToString());
            foreach (SpCxns chk in Cxns)
            {
                if (id == chk.id)
                {
                    cxns = chk;
                }
            }
            LineX.X1 = LineX.X2 = GetCanvasX(cxns.pt.X);
            LineY.Y1 = LineY.Y2 = GetCanvasY(cxns.pt.Y);
        }

        // polar調整値ハンドル一覧選択変更イベント
        private void ListBoxT4_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Path-point lists hold coded strings, not ids, so the point is found by index instead
            // of by search.
            if (ListBoxT4.SelectedIndex < 0)
                return;

            string work = ListBoxT4.SelectedItem.ToString();
            // Entries have the form built in ShowSelectedHandleT: "s", two digits of object index,
            // three of segment index and one of point index. For example, "s012031" gives object
            // 1, segment 203, point 1.
            int objIndex = int.Parse(work.Substring(1, 2));
            int sptIndex = int.Parse(work.Substring(3, 3));
            int ptIndex = int.Parse(work.Substring(6, 1));

            // The decoded indices go straight into Objs, so an entry whose object, segment or
            // point no longer exists throws.
            LineX.X1 = LineX.X2 = GetCanvasX(Objs[objIndex].spt[sptIndex].pt[ptIndex].X);
            LineY.Y1 = LineY.Y2 = GetCanvasY(Objs[objIndex].spt[sptIndex].pt[ptIndex].Y);
        }

        // polar調整値ハンドル一覧フォーカス取得イベント
        private void ListBoxT4_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus counterpart of the selection handler above, for the free path-point list.
            if (ListBoxT4.SelectedIndex < 0)
                return;

            string work = ListBoxT4.SelectedItem.ToString();
            int objIndex = int.Parse(work.Substring(1, 2));
            int sptIndex = int.Parse(work.Substring(3, 3));
            int ptIndex = int.Parse(work.Substring(6, 1));

            LineX.X1 = LineX.X2 = GetCanvasX(Objs[objIndex].spt[sptIndex].pt[ptIndex].X);
            LineY.Y1 = LineY.Y2 = GetCanvasY(Objs[objIndex].spt[sptIndex].pt[ptIndex].Y);
        }

        // 連携先polar調整値ハンドル一覧選択変更イベント
        private void ListBoxT5_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Bound path-point list: the same decoding, moving the guides to that point.
            if (ListBoxT5.SelectedIndex < 0)
                return;

            string work = ListBoxT5.SelectedItem.ToString();
            int objIndex = int.Parse(work.Substring(1, 2));
            int sptIndex = int.Parse(work.Substring(3, 3));
            int ptIndex = int.Parse(work.Substring(6, 1));

            LineX.X1 = LineX.X2 = GetCanvasX(Objs[objIndex].spt[sptIndex].pt[ptIndex].X);
            LineY.Y1 = LineY.Y2 = GetCanvasY(Objs[objIndex].spt[sptIndex].pt[ptIndex].Y);
        }

        // 連携先polar調整値ハンドル一覧フォーカス取得イベント
        private void ListBoxT5_GotFocus(object sender, RoutedEventArgs e)
        {
            // Re-centres the guides on the bound path point when focus returns to the list.
            if (ListBoxT5.SelectedIndex < 0)
                return;

            string work = ListBoxT5.SelectedItem.ToString();
            int objIndex = int.Parse(work.Substring(1, 2));
            int sptIndex = int.Parse(work.Substring(3, 3));
            int ptIndex = int.Parse(work.Substring(6, 1));

            LineX.X1 = LineX.X2 = GetCanvasX(Objs[objIndex].spt[sptIndex].pt[ptIndex].X);
            LineY.Y1 = LineY.Y2 = GetCanvasY(Objs[objIndex].spt[sptIndex].pt[ptIndex].Y);
        }

        // ハンドル種別ラジオボタンチェックイベント
        private void RadioButtonT1_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checked can be raised while the window is still being built, before this list
                // field is assigned.
                if (ListBoxT2 == null)
                    return;

                // Picks the first free connection when the list has items but none is selected.
                if (ListBoxT2.Items.Count > 0 && ListBoxT2.SelectedIndex < 0)
                {
                    ListBoxT2.SelectedIndex = 0;
                }
                if (ListBoxT2.SelectedIndex >= 0)
                {
                    ListBoxT2.ScrollIntoView(ListBoxT2.SelectedItem);
                }
                // Redraws so the canvas reflects the handle kind just chosen.
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        // ハンドル種別ラジオボタンチェックイベント
        private void RadioButtonT2_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same start-up guard as above, for the free path-point list.
                if (ListBoxT4 == null)
                    return;

                // Picks the first free path point when nothing is selected yet.
                if (ListBoxT4.Items.Count > 0 && ListBoxT4.SelectedIndex < 0)
                {
                    ListBoxT4.SelectedIndex = 0;
                }
                if (ListBoxT4.SelectedIndex >= 0)
                {
                    ListBoxT4.ScrollIntoView(ListBoxT4.SelectedItem);
                }
                ReDraw();
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        // 座標編集対象の選択変更イベント
        private void ListBoxT1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The lists are rebuilt only while the fifth tab (index 4) is shown.
                if (TabControl1.SelectedIndex == 4)
                {
                    ShowSelectedHandleT();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // 座標編集対象の選択変更イベント
        public void ShowSelectedHandleT()
        {
            try
            {
                // With no handle chosen, the lists are left as they are and only the canvas is
                // redrawn.
                if (ListBoxT1.SelectedItem == null)
                {
                    ReDraw();
                    return;
                }

                // GetAdjById's result is used as an index into Adjs.
                int selId = int.Parse(ListBoxT1.SelectedItem.ToString());
                SpAdjs wkAdjs = Adjs[GetAdjById(selId)];
                AdjType adjType = wkAdjs.adjType;

                // The label tells the user which handle kind is being bound.
                switch(adjType)
                {
                    case AdjType.TypeX:
                        LabelT1.Content = "※xy調整ハンドル（横方向）が選択されてます";
                        break;
                    case AdjType.TypeY:
                        LabelT1.Content = "※xy調整ハンドル（縦方向）が選択されてます";
                        break;
                    case AdjType.TypeXY:
                        LabelT1.Content = "※xy調整ハンドル（縦横方向）が選択されてます";
                        break;
                    case AdjType.TypeA:
                        LabelT1.Content = "※polar調整ハンドル（角度）が選択されてます";
                        break;
                    case AdjType.TypeR:
                        LabelT1.Content = "※polar調整ハンドル（半径）が選択されてます";
                        break;
                    case AdjType.TypeAR:
                        LabelT1.Content = "※polar調整ハンドル（角度・半径）が選択されてます";
                        break;
                    default:
                        LabelT1.Content = "";
                        break;
                }

                // Clearing empties both selections, so the selection code below picks the first
                // entry again.
                ListBoxT2.Items.Clear();
                ListBoxT3.Items.Clear();
                foreach (SpCxns cxns in Cxns)
                {
                    // mark -1 means free (listed in ListBoxT2), 1 means bound to this handle
                    // (ListBoxT3), and 0 means bound elsewhere or of the wrong kind (listed in
                    // neither). An ahId of 0 or more means a handle is assigned on that axis.
                    int mark = -1;
                    switch (adjType)
                    {
                        case AdjType.TypeX:
                            // An x-direction handle skips connections already marked TypeAR and
                            // then looks only at the X binding.
                            if (cxns.adjType == AdjType.TypeAR) mark = 0;                        // 「×」
                            else if (cxns.ahIdX == wkAdjs.id) mark = 1;                          // 「◎」
                            else if (cxns.ahIdX >= 0) mark = 0;                                  // 「×」
                            break;
                        case AdjType.TypeY:
                            if (cxns.adjType == AdjType.TypeAR) mark = 0;                        // 「×」
                            else if (cxns.ahIdY == wkAdjs.id) mark = 1;                          // 「◎」
                            else if (cxns.ahIdY >= 0) mark = 0;                                  // 「×」
                            break;
                        case AdjType.TypeXY:
                            // Both axes must point at this handle to count as bound. For example,
                            // with ahIdX=3, ahIdY=-1 and handle id 3, the result is mark 0, so the
                            // point is hidden from both lists.
                            if (cxns.adjType == AdjType.TypeAR) mark = 0;                        // 「×」
                            else if (cxns.ahIdX == wkAdjs.id && cxns.ahIdY == wkAdjs.id) mark = 1;  // 「◎」
                            else if (cxns.ahIdX >= 0 || cxns.ahIdY >= 0) mark = 0;               // 「×」
                            break;
                        case AdjType.TypeA:
                            // A polar handle skips TypeXY connections. The angle binding is kept
                            // in ahIdX and the radius binding in ahIdY.
                            if (cxns.adjType == AdjType.TypeXY) mark = 0;                        // 「×」
                            else if (cxns.ahIdX == wkAdjs.id) mark = 1;                          // 「◎」
                            else if (cxns.ahIdX >= 0) mark = 0;                                  // 「×」
                            break;
                        case AdjType.TypeR:
                            if (cxns.adjType == AdjType.TypeXY) mark = 0;                        // 「×」
                            else if (cxns.ahIdY == wkAdjs.id) mark = 1;                          // 「◎」
                            else if (cxns.ahIdY >= 0) mark = 0;                                  // 「×」
                            break;
                        case AdjType.TypeAR:
                            if (cxns.adjType == AdjType.TypeXY) mark = 0;                        // 「×」
                            else if (cxns.ahIdX == wkAdjs.id && cxns.ahIdY == wkAdjs.id) mark = 1;  // 「◎」
                            else if (cxns.ahIdX >= 0 || cxns.ahIdY >= 0) mark = 0;               // 「×」
                            break;
                        default:
                            break;
                    }
                    // Connections with mark 0 are added to neither list, so they cannot be picked
                    // for this handle.
                    if (mark == -1)
                    {
                        ListBoxT2.Items.Add(cxns.id);
                    }
                    if (mark == 1)
                    {
                        ListBoxT3.Items.Add(cxns.id);
                    }
                }

                // Selects and scrolls to the first entry, because Clear removed the earlier
                // selection.
                if (ListBoxT2.Items.Count > 0)
                {
                    if (ListBoxT2.SelectedIndex < 0)
                    {
                        ListBoxT2.SelectedIndex = 0;
                    }
                    ListBoxT2.ScrollIntoView(ListBoxT2.SelectedItem);
                }
                if (ListBoxT3.Items.Count > 0)
                {
                    if (ListBoxT3.SelectedIndex < 0)
                    {
                        ListBoxT3.SelectedIndex = 0;
                    }
                    ListBoxT3.ScrollIntoView(ListBoxT3.SelectedItem);
                }

                ListBoxT4.Items.Clear();
                ListBoxT5.Items.Clear();
                // Same classification for path points, which keep per-point arrays (adjType,
                // ahIdX, ahIdY) indexed 0 to 3.
                for (int objIndex = 0; objIndex < Objs.Count; objIndex++)
                {
                    for (int sptIndex = 0; sptIndex < Objs[objIndex].spt.Count; sptIndex++)
                    {
                        // Each segment is read as up to four points. The segment type below
                        // decides which of them are listed.
                        for (int ptIndex = 0; ptIndex < 4; ptIndex++)
                        {
                            // The marks mean the same here as for connections: -1 free, 1 bound
                            // here, 0 hidden.
                            int mark = -1;
                            switch (adjType)
                            {
                                case AdjType.TypeX:
                                    if (Objs[objIndex].spt[sptIndex].adjType[ptIndex] == AdjType.TypeAR) mark = 0;                        // 「×」
                                    else if (Objs[objIndex].spt[sptIndex].ahIdX[ptIndex] == wkAdjs.id) mark = 1;                          // 「◎」
                                    else if (Objs[objIndex].spt[sptIndex].ahIdX[ptIndex] >= 0) mark = 0;                                  // 「×」
                                    break;
                                case AdjType.TypeY:
                                    if (Objs[objIndex].spt[sptIndex].adjType[ptIndex] == AdjType.TypeAR) mark = 0;                        // 「×」
                                    else if (Objs[objIndex].spt[sptIndex].ahIdY[ptIndex] == wkAdjs.id) mark = 1;                          // 「◎」
                                    else if (Objs[objIndex].spt[sptIndex].ahIdY[ptIndex] >= 0) mark = 0;                                  // 「×」
                                    break;
                                case AdjType.TypeXY:
                                    if (Objs[objIndex].spt[sptIndex].adjType[ptIndex] == AdjType.TypeAR) mark = 0;                        // 「×」
                                    else if (Objs[objIndex].spt[sptIndex].ahIdX[ptIndex] == wkAdjs.id
                                        && Objs[objIndex].spt[sptIndex].ahIdY[ptIndex] == wkAdjs.id) mark = 1;  // 「◎」
                                    else if (Objs[objIndex].spt[sptIndex].ahIdX[ptIndex] >= 0
                                            || Objs[objIndex].spt[sptIndex].ahIdY[ptIndex] >= 0) mark = 0;               // 「×」
                                    break;
                                case AdjType.TypeA:
                                    if (Objs[objIndex].spt[sptIndex].adjType[ptIndex] == AdjType.TypeXY) mark = 0;                        // 「×」
                                    else if (Objs[objIndex].spt[sptIndex].ahIdX[ptIndex] == wkAdjs.id) mark = 1;                          // 「◎」
                                    else if (Objs[objIndex].spt[sptIndex].ahIdX[ptIndex] >= 0) mark = 0;                                  // 「×」
                                    break;
                                case AdjType.TypeR:
                                    if (Objs[objIndex].spt[sptIndex].adjType[ptIndex] == AdjType.TypeXY) mark = 0;                        // 「×」
                                    else if (Objs[objIndex].spt[sptIndex].ahIdY[ptIndex] == wkAdjs.id) mark = 1;                          // 「◎」
                                    else if (Objs[objIndex].spt[sptIndex].ahIdY[ptIndex] >= 0) mark = 0;                                  // 「×」
                                    break;
                                case AdjType.TypeAR:
                                    if (Objs[objIndex].spt[sptIndex].adjType[ptIndex] == AdjType.TypeXY) mark = 0;                        // 「×」
                                    else if (Objs[objIndex].spt[sptIndex].ahIdX[ptIndex] == wkAdjs.id
                                        && Objs[objIndex].spt[sptIndex].ahIdY[ptIndex] == wkAdjs.id) mark = 1;  // 「◎」
                                    else if (Objs[objIndex].spt[sptIndex].ahIdX[ptIndex] >= 0
                                            || Objs[objIndex].spt[sptIndex].ahIdY[ptIndex] >= 0) mark = 0;               // 「×」
                                    break;
                                default:
                                    break;
                            }
                            // A segment's point 0 is listed only for the object's first segment,
                            // so later segments contribute only points 1 to 3.
                            if (sptIndex == 0 && ptIndex == 0 || ptIndex > 0)
                            {
                                // Close segments contribute no points.
                                if (Objs[objIndex].spt[sptIndex].type != Type.TypeClose)
                                {
                                    if (Objs[objIndex].spt[sptIndex].type != Type.TypeMove || ptIndex <= 0)
                                    {
                                        // Move segments keep only point 0, Line segments keep
                                        // points 0 and 1, and other types keep all four. For
                                        // segments [Move, Line, Bezier, Close] of object 0, this
                                        // lists s000000, s000011, s000021, s000022 and s000023.
                                        if (Objs[objIndex].spt[sptIndex].type != Type.TypeLine || ptIndex <= 1)
                                        {

                                            if (mark == -1)
                                            {
                                                // The zero padding lets the decoders use fixed
                                                // offsets and makes string sorting follow object,
                                                // segment and point order. Object indices must stay
                                                // below 100 and segment indices below 1000 for the
                                                // widths to hold.
                                                ListBoxT4.Items.Add($"s{objIndex:00}{sptIndex:000}{ptIndex:0}");
                                            }
                                            if (mark == 1)
                                            {
                                                ListBoxT5.Items.Add($"s{objIndex:00}{sptIndex:000}{ptIndex:0}");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Selects and scrolls to the first path point after the rebuild.
                if (ListBoxT4.Items.Count > 0)
                {
                    if (ListBoxT4.SelectedIndex < 0)
                    {
                        ListBoxT4.SelectedIndex = 0;
                    }
                    ListBoxT4.ScrollIntoView(ListBoxT4.SelectedItem);
                }
                if (ListBoxT5.Items.Count > 0)
                {
                    if (ListBoxT5.SelectedIndex < 0)
                    {
                        ListBoxT5.SelectedIndex = 0;
                    }
                    ListBoxT5.ScrollIntoView(ListBoxT5.SelectedItem);
                }

                // Redraws once, after all four lists are filled.
                ReDraw();
            }
            catch
            {
                throw;
            }
        }

        // xy調整値ハンドル追加
        private void ButtonT2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Needs both a chosen handle and a free connection.
                if (ListBoxT1.SelectedItem == null || ListBoxT2.SelectedItem == null)
                    return;

                // When a rubber-band SelectArea is on the canvas, ContextMenuItem1_ClickFunc
                // handles the request instead and the list selection is ignored.
                if (Canvas1.Children.IndexOf(SelectArea) >= 0)
                {
                    ContextMenuItem1_ClickFunc();
                    return;
                }

                // Stores the position so the next free entry can be selected after removal.
                int orgIndex = ListBoxT2.SelectedIndex;

                SolidColorBrush br = Brushes.Black;
                SpCxns cxnsWk = new SpCxns();
                // Lime marks a found connection. If none matches, the marker is drawn in black at
                // a default SpCxns point.
                foreach (SpCxns chk in Cxns)
                {
                    if (ListBoxT2.SelectedItem.ToString() == chk.id.ToString())
                    {
                        cxnsWk = chk;
                        br = Brushes.Lime;
                        break;
                    }
                }
                // Only the lists and the marker change here; no Cxns field is modified.
                DrawRect(cxnsWk.pt, br);

                // The item is added to ListBoxT3 and selected first, because removing it from
                // ListBoxT2 clears ListBoxT2.SelectedItem.
                ListBoxT3.Items.Add(ListBoxT2.SelectedItem);
                ListBoxT3.SelectedItem = ListBoxT2.SelectedItem;
                ListBoxT2.Items.Remove(ListBoxT2.SelectedItem);

                // Keeps the cursor at the same position. For example, removing index 4 of 5 items
                // leaves 4 items, so index 3 is selected. When the list becomes empty, the index
                // becomes -1 and nothing is selected.
                if (ListBoxT2.Items.Count > orgIndex)
                {
                    ListBoxT2.SelectedIndex = orgIndex;
                }
                else
                {
                    ListBoxT2.SelectedIndex = ListBoxT2.Items.Count - 1;
                }

                ListBoxT2.ScrollIntoView(ListBoxT2.SelectedItem);

                ListBoxT3.Items.SortDescriptions.Clear();
                // An empty property name sorts by the items themselves. The entries are int ids,
                // so they sort numerically.
                ListBoxT3.Items.SortDescriptions.Add(new SortDescription("", ListSortDirection.Ascending));
                ListBoxT3.ScrollIntoView(ListBoxT3.SelectedItem);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // xy調整値ハンドル解除
        private void ButtonT3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Needs a chosen handle and at least one bound connection.
                if (ListBoxT1.SelectedItem == null || ListBoxT3.SelectedItem == null)
                    return;

                if (Canvas1.Children.IndexOf(SelectArea) >= 0)
                {
                    ContextMenuItem2_ClickFunc();
                    return;
                }

                int orgIndex = ListBoxT3.SelectedIndex;

                // Copies the selection first, because removing items while enumerating
                // SelectedItems would change that collection mid-loop.
                List<object> lsSelectedItems = new List<object>();
                foreach (object selItem in ListBoxT3.SelectedItems)
                {
                    lsSelectedItems.Add(selItem);
                }

                // Several bound connections can be released at once.
                foreach (Object itemSelected in lsSelectedItems)
                {
                    foreach (SpCxns cxns in Cxns)
                    {
                        // Entries with no matching connection stay in ListBoxT3.
                        if (itemSelected.ToString() == cxns.id.ToString())
                        {
                            ListBoxT2.Items.Add(itemSelected);
                            ListBoxT2.SelectedItem = itemSelected;
                            ListBoxT3.Items.Remove(itemSelected);
                            DrawRect(cxns.pt, Brushes.Black);
                            break;
                        }
                    }
                }

                // Uses the index of the first selected item, clamped to the new end of the list.
                if (ListBoxT3.Items.Count > orgIndex)
                {
                    ListBoxT3.SelectedIndex = orgIndex;
                }
                else
                {
                    ListBoxT3.SelectedIndex = ListBoxT3.Items.Count - 1;
                }

                ListBoxT3.ScrollIntoView(ListBoxT3.SelectedItem);

                ListBoxT2.Items.SortDescriptions.Clear();
                // Re-sorts the free list so the returned ids drop into numeric order.
                ListBoxT2.Items.SortDescriptions.Add(new SortDescription("", ListSortDirection.Ascending));
                ListBoxT2.ScrollIntoView(ListBoxT2.SelectedItem);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // polar調整値ハンドル追加
        private void ButtonT4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Needs a chosen handle and a free path point.
                if (ListBoxT1.SelectedItem == null || ListBoxT4.SelectedItem == null)
                    return;

                if (Canvas1.Children.IndexOf(SelectArea) >= 0)
                {
                    ContextMenuItem1_ClickFunc();
                    return;
                }

                int orgIndex = ListBoxT4.SelectedIndex;

                // Decodes the fixed-width entry string into object, segment and point indices.
                string work = ListBoxT4.SelectedItem.ToString();
                int objIndex = int.Parse(work.Substring(1, 2));
                int sptIndex = int.Parse(work.Substring(3, 3));
                int ptIndex = int.Parse(work.Substring(6, 1));

                // Lime marks the point as bound on the canvas.
                DrawRect(Objs[objIndex].spt[sptIndex].pt[ptIndex], Brushes.Lime);

                // Adds and selects in ListBoxT5 before removing, so the selected item is still
                // available.
                ListBoxT5.Items.Add(ListBoxT4.SelectedItem);
                ListBoxT5.SelectedItem = ListBoxT4.SelectedItem;
                ListBoxT4.Items.Remove(ListBoxT4.SelectedItem);

                if (ListBoxT4.Items.Count > orgIndex)
                {
                    ListBoxT4.SelectedIndex = orgIndex;
                }
                else
                {
                    ListBoxT4.SelectedIndex = ListBoxT4.Items.Count - 1;
                }

                ListBoxT4.ScrollIntoView(ListBoxT4.SelectedItem);

                ListBoxT5.Items.SortDescriptions.Clear();
                // Entries are strings, so this is string order, which the zero padding keeps in
                // index order.
                ListBoxT5.Items.SortDescriptions.Add(new SortDescription("", ListSortDirection.Ascending));
                ListBoxT5.ScrollIntoView(ListBoxT5.SelectedItem);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // polar調整値ハンドル解除
        private void ButtonT5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ListBoxT1.SelectedItem == null || ListBoxT5.SelectedItem == null)
                    return;

                if (Canvas1.Children.IndexOf(SelectArea) >= 0)
                {
                    ContextMenuItem2_ClickFunc();
                    return;
                }

                // Stored so the selection stays near the released entries.
                int orgIndex = ListBoxT5.SelectedIndex;

                // Snapshot of the selection, because the loop removes items from ListBoxT5.
                List<object> lsSelectedItems = new List<object>();
                foreach (object selItem in ListBoxT5.SelectedItems)
                {
                    lsSelectedItems.Add(selItem);
                }

                foreach (Object itemSelected in lsSelectedItems)
                {
                    string work = itemSelected.ToString();
                    int objIndex = int.Parse(work.Substring(1, 2));
                    int sptIndex = int.Parse(work.Substring(3, 3));
                    int ptIndex = int.Parse(work.Substring(6, 1));

                    // Bezier points 1 and 2 get back their light-blue control-point colour, and
                    // every other point returns to black.
                    if ((ptIndex == 1 || ptIndex == 2) && Objs[objIndex].spt[sptIndex].type == Type.TypeBezier)
                    {
                        DrawRect(Objs[objIndex].spt[sptIndex].pt[ptIndex], Brushes.LightSkyBlue);
                    }
                    else
                    {
                        DrawRect(Objs[objIndex].spt[sptIndex].pt[ptIndex], Brushes.Black);
                    }

                    // Each released point goes back to the free list and becomes its selection.
                    ListBoxT4.Items.Add(itemSelected);
                    ListBoxT4.SelectedItem = itemSelected;
                    ListBoxT5.Items.Remove(itemSelected);
                }

                if (ListBoxT5.Items.Count > orgIndex)
                {
                    ListBoxT5.SelectedIndex = orgIndex;
                }
                else
                {
                    ListBoxT5.SelectedIndex = ListBoxT5.Items.Count - 1;
                }

                ListBoxT5.ScrollIntoView(ListBoxT5.SelectedItem);

                ListBoxT4.Items.SortDescriptions.Clear();
                // Restores padded-string order in the free list.
                ListBoxT4.Items.SortDescriptions.Add(new SortDescription("", ListSortDirection.Ascending));
                ListBoxT4.ScrollIntoView(ListBoxT4.SelectedItem);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // 項目のcontrol制御
        private void ListBoxT3_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Requires both a handle and a bound connection.
                if(ListBoxT1.SelectedIndex < 0 || ListBoxT3.SelectedIndex < 0)
                {
                    return;
                }

                // The cast throws InvalidCastException if OriginalSource is not a
                // DependencyObject. The catch below then reports it.
                var parent = VisualTreeHelper.GetParent((DependencyObject)e.OriginalSource);
                // Reacts only when the double-click lands on an item's text or border, so clicks
                // on the scroll bar or the empty area are ignored.
                if ((e.OriginalSource.GetType() == typeof(TextBlock) || e.OriginalSource.GetType() == typeof(Border))
                    && (parent.GetType() == typeof(System.Windows.Controls.ContentPresenter)
                        || parent.GetType() == typeof(System.Windows.Controls.ListBoxItem)))
                {
                    int selId = int.Parse(ListBoxT1.SelectedItem.ToString());
                    SpAdjs wkAdjs = Adjs[GetAdjById(selId)];

                    // Ratios start at 1/1 and are prefilled only when exactly one entry is
                    // selected. With several selected, the dialog opens at 1/1.
                    int adjNumeX = 1;
                    int adjDenomX = 1;
                    int adjNumeY = 1;
                    int adjDenomY = 1;

                    if (ListBoxT3.SelectedItems.Count == 1)
                    {
                        int cxnsIndex = 0;
                        // Finds the connection behind the single selected id. If no id matches,
                        // index 0 is used.
                        for (int ix = 0; ix < Cxns.Count; ix++)
                        {
                            if (ListBoxT3.SelectedItem.ToString() == Cxns[ix].id.ToString())
                            {
                                cxnsIndex = ix;
                                break;
                            }
                        }
                        adjNumeX = Cxns[cxnsIndex].numeX;
                        adjDenomX = Cxns[cxnsIndex].denomX;
                        adjNumeY = Cxns[cxnsIndex].numeY;
                        adjDenomY = Cxns[cxnsIndex].denomY;
                    }

                    // The handle kind is passed so the dialog can decide which of the X and Y
                    // ratios apply.
                    RatioDialog window = new RatioDialog(wkAdjs.adjType, adjNumeX, adjDenomX, adjNumeY, adjDenomY);
                    window.Owner = Window.GetWindow(this);

                    // ShowDialog returns a nullable bool, and only an explicit true (OK) applies
                    // the values.
                    var ret = window.ShowDialog();
                    if (ret == true)
                    {
                        (adjNumeX, adjDenomX, adjNumeY, adjDenomY) = window.GetValues();

                        // One set of ratios is written to every selected bound connection.
                        foreach (Object itemSelected in ListBoxT3.SelectedItems)
                        {
                            for (int ix = 0; ix < Cxns.Count; ix++)
                            {
                                if (itemSelected.ToString() == Cxns[ix].id.ToString())
                                {
                                    Cxns[ix].numeX = adjNumeX;
                                    Cxns[ix].denomX = adjDenomX;
                                    Cxns[ix].numeY = adjNumeY;
                                    Cxns[ix].denomY = adjDenomY;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // 項目のcontrol制御
        private void ListBoxT5_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Path-point counterpart of the handler above.
                if (ListBoxT1.SelectedIndex < 0 || ListBoxT5.SelectedIndex < 0)
                {
                    return;
                }

                var parent = VisualTreeHelper.GetParent((DependencyObject)e.OriginalSource);
                if ((e.OriginalSource.GetType() == typeof(TextBlock) || e.OriginalSource.GetType() == typeof(Border))
                    && (parent.GetType() == typeof(System.Windows.Controls.ContentPresenter)
                        || parent.GetType() == typeof(System.Windows.Controls.ListBoxItem)))
                {
                    int selId = int.Parse(ListBoxT1.SelectedItem.ToString());
                    SpAdjs wkAdjs = Adjs[GetAdjById(selId)];

                    int adjNumeX = 1;
                    int adjDenomX = 1;
                    int adjNumeY = 1;
                    int adjDenomY = 1;

                    // Prefills from the single selected path point's per-point ratio arrays.
                    if (ListBoxT5.SelectedItems.Count == 1)
                    {
                        string work = ListBoxT5.SelectedItem.ToString();
                        int objIndex = int.Parse(work.Substring(1, 2));
                        int sptIndex = int.Parse(work.Substring(3, 3));
                        int ptIndex = int.Parse(work.Substring(6, 1));

                        adjNumeX = Objs[objIndex].spt[sptIndex].numeX[ptIndex];
                        adjDenomX = Objs[objIndex].spt[sptIndex].denomX[ptIndex];
                        adjNumeY = Objs[objIndex].spt[sptIndex].numeY[ptIndex];
                        adjDenomY = Objs[objIndex].spt[sptIndex].denomY[ptIndex];

                    }
                    // Opens the same dialog, owned by this window, for path points.
                    RatioDialog window = new RatioDialog(wkAdjs.adjType, adjNumeX, adjDenomX, adjNumeY, adjDenomY);
                    window.Owner = Window.GetWindow(this);

                    var ret = window.ShowDialog();
                    if (ret == true)
                    {
                        (adjNumeX, adjDenomX, adjNumeY, adjDenomY) = window.GetValues();

                        // Writes the chosen ratios into each selected point's slot in the four
                        // ratio arrays.
                        foreach (Object itemSelected in ListBoxT5.SelectedItems)
                        {
                            string work = itemSelected.ToString();
                            int objIndex = int.Parse(work.Substring(1, 2));
                            int sptIndex = int.Parse(work.Substring(3, 3));
                            int ptIndex = int.Parse(work.Substring(6, 1));

                            Objs[objIndex].spt[sptIndex].numeX[ptIndex] = adjNumeX;
                            Objs[objIndex].spt[sptIndex].denomX[ptIndex] = adjDenomX;
                            Objs[objIndex].spt[sptIndex].numeY[ptIndex] = adjNumeY;
                            Objs[objIndex].spt[sptIndex].denomY[ptIndex] = adjDenomY;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
