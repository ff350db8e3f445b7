/*
 * Handles the two kinds of adjustment handle edited in this window: X/Y handles on the A controls
 * and angle/radius handles on the B controls. Adding a handle creates an SpAdjs with the next
 * MaxAdjId, appends it to Adjs, and lists its id both in ListBoxA1 or ListBoxB1 and in the shared
 * ListBoxT1. Deleting or retyping a handle first unlinks it from every connection in Cxns and
 * every point slot in Objs, and only then updates Adjs and the lists. Slider values are per-mille
 * of the frame (path size plus margins) or of the frame's circumscribed radius. They are converted
 * to handle coordinates on Change and back again for display. The B sliders also drive a preview
 * line drawn from the frame centre.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OfficeShapeTool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        //  A1  //////////////////////////////////////////////////////////
        //  調整ハンドルX・Y  追加
        private void ButtonAadd_Click(object sender, RoutedEventArgs e)
        {
            // Any exception in the steps below is reported in an error box instead of reaching
            // WPF, but steps already done stay done.
            try
            {
                // Guard: while Header is empty no handle is created and nothing else changes.
                if (Header == "")
                    return;

                SpAdjs a = new SpAdjs();

                // Pre-increment gives the new handle an id one above the previous maximum; removal
                // never lowers MaxAdjId, so ids are not reused after a delete.
                a.id = ++MaxAdjId;

                // The allowed range spans the whole frame: the path extent widened by each margin,
                // so its minimum sits at minus the left or top margin.
                a.minX = -LeftMergin;
                a.minY = -TopMergin;
                a.maxX = this.PathPt.X + RightMergin;
                a.maxY = this.PathPt.Y + BottomMergin;
                // Start sits at the frame centre. Example: PathPt.X 100, margins 10 and 10 gives
                // minX -10, maxX 110 and initX (-10 + 110)/2 = 50, the middle of the path.
                a.initX = (a.minX + a.maxX) / 2;
                // Same centring on the vertical axis, using the top and bottom margins.
                a.initY = (a.minY + a.maxY) / 2;
                a.adjType = AdjType.TypeXY; //   X・Y調整ハンドル

                // The handle is stored in Adjs and its id is listed twice: in ListBoxA1, which
                // holds only X/Y handles, and in ListBoxT1, which holds handles of both kinds.
                this.Adjs.Add(a);
                this.ListBoxA1.Items.Add(a.id);
                this.ListBoxT1.Items.Add(a.id);
                this.ListBoxA1.SelectedIndex = this.ListBoxA1.Items.Count - 1;
                this.ListBoxA1.ScrollIntoView(this.ListBoxA1.SelectedItem);
                // Both boxes are checked to match TypeXY, so pressing Change without touching them
                // keeps the type unchanged and no links are cleared.
                this.CheckBoxA1.IsChecked = true;
                this.CheckBoxA2.IsChecked = true;

                // ListBoxT1 gets a default selection only when it has none, so an existing
                // selection there is kept.
                if(this.ListBoxT1.SelectedIndex < 0)
                {
                    this.ListBoxT1.SelectedIndex = 0;
                    this.ListBoxT1.ScrollIntoView(this.ListBoxT1.SelectedItem);
                }

                // Loads the new handle's stored values into the A sliders and text boxes, then
                // redraws.
                ShowSelectedHandleA();
            }
            catch (Exception ex)
            {
                // Shows the exception message in an error dialog.
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //  指定idを削除
        private void RemoveListBoxA1Item(string idStr)
        {
            // Ids are stored in the lists as ints, so their text parses back; a non-numeric string
            // would throw FormatException to the caller's handler.
            int id = int.Parse(idStr);
            int adjs_idx;

            // The returned value is used directly as an index into Adjs for the rest of this
            // method.
            adjs_idx = GetAdjById(id);

            //  Adjに対応するCxnを削除
            for (int i = 0; i < this.Cxns.Count; i++)
            {
                // A connection linked to this handle on X is unlinked: the id becomes -1 and its
                // numerator and denominator both reset to 1, a ratio of 1/1.
                if (this.Cxns[i].ahIdX == this.Adjs[adjs_idx].id)
                {
                    this.Cxns[i].ahIdX = -1;
                    this.Cxns[i].denomX = 1;
                    this.Cxns[i].numeX = 1;
                }
                // The same unlinking is done independently for the Y link, so a connection tied to
                // this handle on both axes loses both links.
                if (this.Cxns[i].ahIdY == this.Adjs[adjs_idx].id)
                {
                    this.Cxns[i].ahIdY = -1;
                    this.Cxns[i].denomY = 1;
                    this.Cxns[i].numeY = 1;
                }
                // When neither axis is linked any longer the connection falls back to TypeOther;
                // this also holds for connections that were already unlinked on both axes.
                if (this.Cxns[i].ahIdX == -1 && this.Cxns[i].ahIdY == -1)
                    this.Cxns[i].adjType = AdjType.TypeOther;
            }

            //  Adjに対応する座標を削除
            for (int i = 0; i < this.Objs.Count; i++)
            {
                // Every point in every shape object has four slots (k from 0 to 3), and each slot
                // carries its own X and Y link, ratio and type.
                for (int j = 0; j < this.Objs[i].spt.Count; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        // Same unlinking as for connections, applied per slot.
                        if (this.Objs[i].spt[j].ahIdX[k] == this.Adjs[adjs_idx].id)
                        {
                            this.Objs[i].spt[j].ahIdX[k] = -1;
                            this.Objs[i].spt[j].denomX[k] = 1;
                            this.Objs[i].spt[j].numeX[k] = 1;
                        }
                        if (this.Objs[i].spt[j].ahIdY[k] == this.Adjs[adjs_idx].id)
                        {
                            this.Objs[i].spt[j].ahIdY[k] = -1;
                            this.Objs[i].spt[j].denomY[k] = 1;
                            this.Objs[i].spt[j].numeY[k] = 1;
                        }
                        // A slot with no remaining links reverts to TypeOther.
                        if (this.Objs[i].spt[j].ahIdX[k] == -1 && this.Objs[i].spt[j].ahIdY[k] == -1)
                            this.Objs[i].spt[j].adjType[k] = AdjType.TypeOther;
                    }
                }
            }

            // The handle is removed only after both loops, because they read Adjs[adjs_idx].id on
            // every pass and an earlier removal would shift that index.
            this.Adjs.Remove(this.Adjs[adjs_idx]);
            // Selecting the id in ListBoxT1 is how its position there is found, so the item at the
            // same position can be selected after removal.
            this.ListBoxT1.SelectedItem = id;
            //  削除対象のインデックス保存
            int index1 = this.ListBoxT1.SelectedIndex;
            // The current A1 selection is saved for the same reason; callers remove the selected
            // item, so this is the removed item's position.
            int indexA = this.ListBoxA1.SelectedIndex;
            //  削除
            this.ListBoxT1.Items.Remove(id);
            this.ListBoxA1.Items.Remove(id);
            //  新しい選択番号をセットする
            if (this.ListBoxT1.Items.Count > index1)
            {
                // The neighbour that moved into the removed slot is selected. Example: with three
                // items, removing index 1 leaves two, and index 1 now holds the former third item.
                this.ListBoxT1.SelectedIndex = index1;
            }
            else
            {
                // When the last item was removed, selection moves to the new last item. Example:
                // removing index 2 of three selects index 1, and an empty list gets -1, which
                // clears the selection.
                this.ListBoxT1.SelectedIndex = this.ListBoxT1.Items.Count - 1;
            }
            // The same keep-position-or-clamp rule is applied to ListBoxA1.
            if (this.ListBoxA1.Items.Count > indexA)
            {
                this.ListBoxA1.SelectedIndex = indexA;
            }
            else
            {
                this.ListBoxA1.SelectedIndex = this.ListBoxA1.Items.Count - 1;
            }
        }

        /// <summary>
        /// Deletes the X/Y handle selected in ListBoxA1.
        /// </summary>
        private void ButtonAdel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no selection in ListBoxA1 the button does nothing.
                if (this.ListBoxA1.SelectedIndex < 0)
                    return;

                this.RemoveListBoxA1Item(this.ListBoxA1.SelectedItem.ToString());

                // ListBoxT1 holds every handle of both kinds, so when it is empty the T2 to T5
                // lists and the label are cleared and the drawing is refreshed.
                if (this.ListBoxT1.Items.Count == 0)
                {
                    this.ListBoxT2.Items.Clear();
                    this.ListBoxT3.Items.Clear();
                    this.ListBoxT4.Items.Clear();
                    this.ListBoxT5.Items.Clear();
                    this.LabelT1.Content = "";

                    ReDraw();
                }
                else
                    ShowSelectedHandleA();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Deletes every X/Y handle in ListBoxA1, leaving angle/radius handles in place.
        /// </summary>
        private void ButtonAdelAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Iterating from the end matters because each call removes the item from
                // ListBoxA1.Items; walking forward would shift later items onto indexes already
                // passed.
                for (int i = this.ListBoxA1.Items.Count - 1; i >= 0; i--)
                {
                    RemoveListBoxA1Item(this.ListBoxA1.Items[i].ToString());
                }

                if (this.ListBoxT1.Items.Count == 0)
                {
                    this.ListBoxT2.Items.Clear();
                    this.ListBoxT3.Items.Clear();
                    this.ListBoxT4.Items.Clear();
                    this.ListBoxT5.Items.Clear();
                    this.LabelT1.Content = "";
                }

                // The drawing is refreshed whether or not any handles remain.
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //  調整ハンドルX・Y  変更
        private void ButtonAchg_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a selected handle there is nothing to change.
                if (this.ListBoxA1.SelectedItem == null)
                    return;

                int id = int.Parse(this.ListBoxA1.SelectedItem.ToString());

                // The loop only rewrites fields of the matching entry and never adds to or removes
                // from Adjs, so enumerating it here is allowed; it breaks after the first match.
                foreach (var p in this.Adjs)
                {
                    if (id != p.id)
                    {
                        continue;
                    }

                    //  現行X・Y判定
                    bool cur_x = false, cur_y = false;
                    // The axes the handle controls now are derived from its type; TypeXY counts
                    // for both axes.
                    if (p.adjType == AdjType.TypeX || p.adjType == AdjType.TypeXY)
                        cur_x = true;
                    if (p.adjType == AdjType.TypeY || p.adjType == AdjType.TypeXY)
                        cur_y = true;

                    //  変更後X・Y判定
                    bool update_x = false, update_y = false;
                    // IsChecked is nullable, so comparing with true treats an indeterminate box as
                    // unchecked.
                    if (this.CheckBoxA1.IsChecked == true)
                        update_x = true;
                    if (this.CheckBoxA2.IsChecked == true)
                        update_y = true;

                    // Links are cleared only when the set of axes changes, and then both X and Y
                    // links are cleared even if only one axis changed. Example: XY to X still
                    // unlinks existing X references.
                    if (cur_x != update_x || cur_y != update_y)
                    {
                        //  参照している【接続】のidを初期化する
                        for (int i = 0; i < this.Cxns.Count; i++)
                        {
                            // The first pass clears X links only; the TypeOther fallback for
                            // connections is applied in the Y pass below, once both axes have been
                            // cleared.
                            if (this.Cxns[i].ahIdX == p.id)
                            {
                                this.Cxns[i].ahIdX = -1;
                                this.Cxns[i].denomX = 1;
                                this.Cxns[i].numeX = 1;
                            }
                        }
                        for (int i = 0; i < this.Objs.Count; i++)
                        {
                            for (int j = 0; j < this.Objs[i].spt.Count; j++)
                            {
                                for (int k = 0; k < 4; k++)
                                {
                                    // Same X unlinking for each of the four slots of every point.
                                    if (this.Objs[i].spt[j].ahIdX[k] == p.id)
                                    {
                                        this.Objs[i].spt[j].ahIdX[k] = -1;
                                        this.Objs[i].spt[j].denomX[k] = 1;
                                        this.Objs[i].spt[j].numeX[k] = 1;
                                    }
                                }
                            }
                        }

                        //  参照している【接続】のidを初期化する
                        for (int i = 0; i < this.Cxns.Count; i++)
                        {
                            if (this.Cxns[i].ahIdY == p.id)
                            {
                                this.Cxns[i].ahIdY = -1;
                                this.Cxns[i].denomY = 1;
                                this.Cxns[i].numeY = 1;
                            }
                            // Runs after both axis passes, so a connection that had only X
                            // pointing at this handle also reverts to TypeOther.
                            if (this.Cxns[i].ahIdX == -1 && this.Cxns[i].ahIdY == -1)
                                this.Cxns[i].adjType = AdjType.TypeOther;
                        }
                        for (int i = 0; i < this.Objs.Count; i++)
                        {
                            for (int j = 0; j < this.Objs[i].spt.Count; j++)
                            {
                                for (int k = 0; k < 4; k++)
                                {
                                    if (this.Objs[i].spt[j].ahIdY[k] == p.id)
                                    {
                                        this.Objs[i].spt[j].ahIdY[k] = -1;
                                        this.Objs[i].spt[j].denomY[k] = 1;
                                        this.Objs[i].spt[j].numeY[k] = 1;
                                    }
                                    // Same fallback for point slots that are left with no links.
                                    if (this.Objs[i].spt[j].ahIdX[k] == -1 && this.Objs[i].spt[j].ahIdY[k] == -1)
                                        this.Objs[i].spt[j].adjType[k] = AdjType.TypeOther;
                                }
                            }
                        }
                    }

                    // The type is rebuilt from the check boxes; with neither checked the handle
                    // becomes TypeOther.
                    p.adjType = AdjType.TypeOther;
                    if (update_x == true && update_y == false)
                        p.adjType = AdjType.TypeX;
                    if (update_x == false && update_y == true)
                        p.adjType = AdjType.TypeY;
                    if (update_x == true && update_y == true)
                        p.adjType = AdjType.TypeXY;

                    // Slider values are per-mille of the frame width including margins, shifted
                    // back by the left margin into path coordinates. Example: PathPt.X 100 and
                    // both margins 10 give a width of 120, so a slider value of 500 yields 500 ×
                    // 120 / 1000 − 10 = 50.
                    p.initX = SliderA1.Value * (this.PathPt.X + LeftMergin + RightMergin) / 1000.0 - LeftMergin;
                    // Minimum and maximum use the same mapping and are not checked here against
                    // the initial value.
                    p.minX = SliderA2.Value * (this.PathPt.X + LeftMergin + RightMergin) / 1000.0 - LeftMergin;
                    p.maxX = SliderA3.Value * (this.PathPt.X + LeftMergin + RightMergin) / 1000.0 - LeftMergin;
                    // The vertical values use the frame height and the top margin in the same way.
                    p.initY = SliderA4.Value * (this.PathPt.Y + TopMergin + BottomMergin) / 1000.0 - TopMergin;
                    p.minY = SliderA5.Value * (this.PathPt.Y + TopMergin + BottomMergin) / 1000.0 - TopMergin;
                    p.maxY = SliderA6.Value * (this.PathPt.Y + TopMergin + BottomMergin) / 1000.0 - TopMergin;

                    break;
                }

                // Reads the just-stored values back into the sliders, so what is shown is the
                // round trip of the conversion.
                ShowSelectedHandleA();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //  指定IDハンドルを描画
        public void ShowSelectedHandleA()
        {
            try
            {
                // With no A selection there is nothing to load; the canvas is only redrawn.
                if (this.ListBoxA1.SelectedItem == null)
                {
                    ReDraw();
                    return;
                }

                // These zeros remain if the selected id is not found in Adjs, and both axis flags
                // stay false.
                double minx = 0;
                double maxx = 0;
                double initx = 0;
                double miny = 0;
                double maxy = 0;
                double inity = 0;
                bool is_x = false, is_y = false;

                int id = int.Parse(this.ListBoxA1.SelectedItem.ToString());

                foreach (var p in this.Adjs)
                {
                    if (p.id == id)
                    {
                        initx = p.initX;
                        minx = p.minX;
                        maxx = p.maxX;
                        inity = p.initY;
                        miny = p.minY;
                        maxy = p.maxY;

                        // The flags feed the two check boxes; a TypeXY handle sets both.
                        if (p.adjType == AdjType.TypeX || p.adjType == AdjType.TypeXY)
                            is_x = true;

                        if (p.adjType == AdjType.TypeY || p.adjType == AdjType.TypeXY)
                            is_y = true;
                        break;
                    }
                }

                //  SliderA  指定値
                this.SliderA1.Value = 1000.0 * (initx + LeftMergin) / (this.PathPt.X + LeftMergin + RightMergin);
                // Each slider takes the inverse of the Change mapping: 1000 × (value + left
                // margin) / frame width. The text box shows the slider value divided by 10 with
                // one decimal, a percentage of the frame. Example: initX 50 with width 120 and
                // left margin 10 gives 500, shown as 50.0.
                this.TextBoxA1.Text = string.Format("{0:##0.0}", this.SliderA1.Value/10.0);
                this.SliderA2.Value = 1000.0 * (minx + LeftMergin) / (this.PathPt.X + LeftMergin + RightMergin);
                this.TextBoxA2.Text = string.Format("{0:##0.0}", this.SliderA2.Value / 10.0);
                this.SliderA3.Value = 1000.0 * (maxx + LeftMergin) / (this.PathPt.X + LeftMergin + RightMergin);
                this.TextBoxA3.Text = string.Format("{0:##0.0}", this.SliderA3.Value / 10.0);
                // The Y sliders use the top margin and the frame height.
                this.SliderA4.Value = 1000.0 * (inity + TopMergin) / (this.PathPt.Y + TopMergin + BottomMergin);
                this.TextBoxA4.Text = string.Format("{0:##0.0}", this.SliderA4.Value / 10.0);
                this.SliderA5.Value = 1000.0 * (miny + TopMergin) / (this.PathPt.Y + TopMergin + BottomMergin);
                this.TextBoxA5.Text = string.Format("{0:##0.0}", this.SliderA5.Value / 10.0);
                this.SliderA6.Value = 1000.0 * (maxy + TopMergin) / (this.PathPt.Y + TopMergin + BottomMergin);
                this.TextBoxA6.Text = string.Format("{0:##0.0}", this.SliderA6.Value / 10.0);

                // The check boxes mirror the stored type, so Change without edits keeps the type
                // unchanged.
                this.CheckBoxA1.IsChecked = is_x;
                this.CheckBoxA2.IsChecked = is_y;

                ReDraw();
            }
            catch
            {
                // Rethrows the same exception, so the calling click handler's error dialog reports
                // it.
                throw;
            }
        }

        //  B1  //////////////////////////////////////////////////////////
        private void SliderB1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The preview line runs from the frame centre at the angle in B1 and out to the
            // initial radius in B4.
            try
            {
                (LineP.X1, LineP.Y1, LineP.X2, LineP.Y2) = GetPolarPos(SliderB1, SliderB4);
            }
            catch
            {
                // Swallow exception silently
            }
        }

        //  B4  //////////////////////////////////////////////////////////
        private void SliderB4_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                (LineP.X1, LineP.Y1, LineP.X2, LineP.Y2) = GetPolarPos(SliderB1, SliderB4);
                // Keeps minimum ≤ initial ≤ maximum across B5, B4 and B6, which Change stores as
                // minY, initY and maxY. Raising B4 above B6 pushes B6 up, and lowering it below B5
                // pulls B5 down.
                if (SliderB5.Value > SliderB4.Value)
                {
                    SliderB5.Value = SliderB4.Value;
                }
                if (SliderB6.Value < SliderB4.Value)
                {
                    SliderB6.Value = SliderB4.Value;
                }
            }
            catch
            {
                // Swallow exception silently
            }
        }

        //  B5  //////////////////////////////////////////////////////////
        private void SliderB5_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Here the preview line uses the minimum radius from B5 instead of the initial one.
            try
            {
                (LineP.X1, LineP.Y1, LineP.X2, LineP.Y2) = GetPolarPos(SliderB1, SliderB5);
                // Raising the minimum above the initial value or the maximum drags each of them up
                // to match.
                if (SliderB5.Value > SliderB4.Value)
                {
                    SliderB4.Value = SliderB5.Value;
                }
                if (SliderB5.Value > SliderB6.Value)
                {
                    SliderB6.Value = SliderB5.Value;
                }
            }
            catch
            {
                // Swallow exception silently
            }
        }

        //  B6  //////////////////////////////////////////////////////////
        private void SliderB6_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The preview line uses the maximum radius from B6.
            try
            {
                (LineP.X1, LineP.Y1, LineP.X2, LineP.Y2) = GetPolarPos(SliderB1, SliderB6);
                // Lowering the maximum below the initial value or the minimum drags each of them
                // down to match.
                if (SliderB6.Value < SliderB4.Value)
                {
                    SliderB4.Value = SliderB6.Value;
                }
                if (SliderB6.Value < SliderB5.Value)
                {
                    SliderB5.Value = SliderB6.Value;
                }
            }
            catch
            {
                // Swallow exception silently
            }
        }

        //  極座標を取得
        private (double x1, double y1, double x2, double y2) GetPolarPos(Slider sa, Slider sr)
        {
            // The frame is the path size plus the margins, the same space the X/Y sliders use.
            double pt_w = this.PathPt.X + this.LeftMergin + this.RightMergin;
            double pt_h = this.PathPt.Y + this.TopMergin + this.BottomMergin;
            // Half the frame diagonal is the radius of the circle through the frame's corners.
            // Example: 120 by 160 gives a diagonal of 200 and a radius of 100.
            double pt_r = Math.Sqrt(pt_w * pt_w + pt_h * pt_h) / 2;    //  図形の外接円の半径

            double x = 0;
            double y = 0;
            // For a zero or negative frame size the end point stays at (0,0), the top-left corner
            // of the canvas, not its centre.
            if (pt_w > 0 && pt_h > 0)
            {
                // sa is in tenths of a degree, so dividing by 1800 instead of 180 gives radians;
                // 900 is 90°. sr is per-mille of the radius. Example: radius 100, sa 0 and sr 500
                // give x = 50 and y = 0.
                x = sr.Value * pt_r / 1000.0 * Math.Cos((sa.Value * Math.PI) / 1800.0);
                y = sr.Value * pt_r / 1000.0 * Math.Sin((sa.Value * Math.PI) / 1800.0);
                // The offset is scaled from frame units to Waku pixels and added to the Waku
                // centre. Example: Waku width 240 with frame width 120 gives 120 + 50 × 2 = 220.
                // WPF's y axis points down, so positive angles turn clockwise on screen.
                x = this.Waku.Width / 2 + x * this.Waku.Width / pt_w;
                y = this.Waku.Height / 2 + y * this.Waku.Height / pt_h;
            }

            // The line always starts at the centre of Waku.
            return (
                x1: this.Waku.Width / 2,
                y1: this.Waku.Height / 2,
                x2: x,
                y2: y
            );
        }

        //  フォーカス取得時  B1
        private void TextBoxB1_GotFocus(object sender, RoutedEventArgs e)
        {
            (LineP.X1, LineP.Y1, LineP.X2, LineP.Y2) = GetPolarPos(SliderB1, SliderB4);
        }

        //  フォーカス取得時  B4
        private void TextBoxB4_GotFocus(object sender, RoutedEventArgs e)
        {
            (LineP.X1, LineP.Y1, LineP.X2, LineP.Y2) = GetPolarPos(SliderB1, SliderB4);
        }

        //  フォーカス取得時  B5
        private void TextBoxB5_GotFocus(object sender, RoutedEventArgs e)
        {
            (LineP.X1, LineP.Y1, LineP.X2, LineP.Y2) = GetPolarPos(SliderB1, SliderB5);
        }

        //  フォーカス取得時  B6
        private void TextBoxB6_GotFocus(object sender, RoutedEventArgs e)
        {
            (LineP.X1, LineP.Y1, LineP.X2, LineP.Y2) = GetPolarPos(SliderB1, SliderB6);
        }

        //  Enterキー入力時  B1
        private void TextBoxB1_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // On Enter, moving focus to the slider and straight back makes the text box lose and
            // regain focus. Whatever runs on losing focus therefore runs for the typed value while
            // the user stays in the box.
            if (e.Key == Key.Return)
            {
                this.SliderB1.Focus();
                this.TextBoxB1.Focus();
            }
        }

        //  Enterキー入力時  B4
        private void TextBoxB4_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Same Enter handling for B4.
            if (e.Key == Key.Return)
            {
                this.SliderB4.Focus();
                this.TextBoxB4.Focus();
            }
        }

        //  Enterキー入力時  B5
        private void TextBoxB5_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Same Enter handling for B5.
            if (e.Key == Key.Return)
            {
                this.SliderB5.Focus();
                this.TextBoxB5.Focus();
            }
        }

        //  Enterキー入力時  B6
        private void TextBoxB6_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Same Enter handling for B6.
            if (e.Key == Key.Return)
            {
                this.SliderB6.Focus();
                this.TextBoxB6.Focus();
            }
        }

        /// <summary>
        /// Switches the radius sliders between two ranges.
        /// </summary>
        private void CheckBoxB3_Change(bool isOn)
        {
            // The wide range lets the minimum and maximum reach ten times the circumscribed radius
            // on the per-mille scale; B1 and B4 keep their current ranges.
            if (isOn)
            {
                SliderB5.Minimum = 0;
                SliderB5.Maximum = 10000;
                SliderB6.Minimum = 0;
                SliderB6.Maximum = 10000;
            }
            else
            {
                // Restores every B range: B1 to ±3600 tenths of a degree (±360°) and the radius
                // sliders to 0 to 1000. A narrower maximum coerces any larger current slider value
                // down to it.
                SliderB1.Minimum = -3600;
                SliderB1.Maximum = 3600;
                SliderB4.Minimum = 0;
                SliderB4.Maximum = 1000;
                SliderB5.Minimum = 0;
                SliderB5.Maximum = 1000;
                SliderB6.Minimum = 0;
                SliderB6.Maximum = 1000;
            }
        }

        /// <summary>
        /// Applies the wide range.
        /// </summary>
        private void CheckBoxB3_Checked(object sender, RoutedEventArgs e)
        {
            CheckBoxB3_Change(true);
        }

        /// <summary>
        /// Applies the normal range.
        /// </summary>
        private void CheckBoxB3_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBoxB3_Change(false);
        }

        /// <summary>
        /// Reloads the angle/radius editor for the newly selected handle.
        /// </summary>
        private void ListBoxB1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //  調整ハンドル  表示
                if (this.TabControl1.SelectedIndex == 3)
                    ShowSelectedHandleB();
            }
            catch (Exception ex)
            {
                // Shows the exception message in an error dialog.
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //  調整ハンドルRA  追加
        private void ButtonBadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // As for X/Y handles, nothing is added while Header is empty.
                if (this.Header == "")
                    return;

                double pt_w = this.PathPt.X + this.LeftMergin + this.RightMergin;
                double pt_h = this.PathPt.Y + this.TopMergin + this.BottomMergin;
                // Same circumscribed radius as GetPolarPos, so radius values are in frame units.
                double pt_r = Math.Sqrt(pt_w * pt_w + pt_h * pt_h) / 2;    //  図形の外接円の半径

                SpAdjs a = new SpAdjs();

                a.id = ++MaxAdjId;

                // For this type, X holds an angle in degrees from 0 to 360 starting at 45, and Y
                // holds a radius from 0 to the full circle radius starting at half of it. Example:
                // a radius of 100 gives initY 50.
                a.minX = 0;
                a.minY = 0;
                a.maxX = 360;
                a.maxY = pt_r;
                a.initX = 45;
                a.initY = pt_r / 2.0;
                // Both check boxes are set to match TypeAR.
                a.adjType = AdjType.TypeAR; //  角度調整  長さ調整

                // As with X/Y handles, the id is listed in ListBoxT1 as well, here beside
                // ListBoxB1.
                this.Adjs.Add(a);
                this.ListBoxB1.Items.Add(a.id);
                this.ListBoxT1.Items.Add(a.id);
                this.ListBoxB1.SelectedIndex = this.ListBoxB1.Items.Count - 1;
                this.ListBoxB1.ScrollIntoView(this.ListBoxB1.SelectedItem);
                this.CheckBoxB1.IsChecked = true;
                this.CheckBoxB2.IsChecked = true;

                // An existing ListBoxT1 selection is left untouched.
                if (this.ListBoxT1.SelectedIndex < 0)
                {
                    this.ListBoxT1.SelectedIndex = 0;
                    this.ListBoxT1.ScrollIntoView(this.ListBoxT1.SelectedItem);
                }

                ShowSelectedHandleB();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //  指定idを削除
        private void RemoveListBoxB1Item(string idStr)
        {
            // Same unlinking as RemoveListBoxA1Item; angle links sit in the X fields and radius
            // links in the Y fields of connections and point slots.
            int id = int.Parse(idStr);
            int adjs_idx;

            adjs_idx = GetAdjById(id);

            //  Adjに対応するCxnを削除
            for (int i = 0; i < this.Cxns.Count; i++)
            {
                // Unlinks connections on X, resetting the ratio to 1/1.
                if (this.Cxns[i].ahIdX == this.Adjs[adjs_idx].id)
                {
                    this.Cxns[i].ahIdX = -1;
                    this.Cxns[i].denomX = 1;
                    this.Cxns[i].numeX = 1;
                }
                // Then the same for Y; a connection with no links left becomes TypeOther.
                if (this.Cxns[i].ahIdY == this.Adjs[adjs_idx].id)
                {
                    this.Cxns[i].ahIdY = -1;
                    this.Cxns[i].denomY = 1;
                    this.Cxns[i].numeY = 1;
                }
                if (this.Cxns[i].ahIdX == -1 && this.Cxns[i].ahIdY == -1)
                    this.Cxns[i].adjType = AdjType.TypeOther;
            }

            //  Adjに対応する座標を削除
            for (int i = 0; i < this.Objs.Count; i++)
            {
                for (int j = 0; j < this.Objs[i].spt.Count; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        // Per-slot unlinking for every point of every object.
                        if (this.Objs[i].spt[j].ahIdX[k] == this.Adjs[adjs_idx].id)
                        {
                            this.Objs[i].spt[j].ahIdX[k] = -1;
                            this.Objs[i].spt[j].denomX[k] = 1;
                            this.Objs[i].spt[j].numeX[k] = 1;
                        }
                        if (this.Objs[i].spt[j].ahIdY[k] == this.Adjs[adjs_idx].id)
                        {
                            this.Objs[i].spt[j].ahIdY[k] = -1;
                            this.Objs[i].spt[j].denomY[k] = 1;
                            this.Objs[i].spt[j].numeY[k] = 1;
                        }
                        if (this.Objs[i].spt[j].ahIdX[k] == -1 && this.Objs[i].spt[j].ahIdY[k] == -1)
                            this.Objs[i].spt[j].adjType[k] = AdjType.TypeOther;
                    }
                }
            }

            // Removed only after the loops, which still index Adjs[adjs_idx].
            this.Adjs.Remove(this.Adjs[adjs_idx]);
            // Finds the item's position in ListBoxT1 so a neighbour can be selected afterwards.
            this.ListBoxT1.SelectedItem = id;
            //  削除対象のインデックス保存
            int index1 = this.ListBoxT1.SelectedIndex;
            int indexB = this.ListBoxB1.SelectedIndex;
            //  削除
            this.ListBoxT1.Items.Remove(id);
            this.ListBoxB1.Items.Remove(id);
            //  新しい選択番号をセットする
            if (this.ListBoxT1.Items.Count > index1)
            {
                this.ListBoxT1.SelectedIndex = index1;
            }
            else
            {
                this.ListBoxT1.SelectedIndex = this.ListBoxT1.Items.Count - 1;
            }
            // The same rule is applied to ListBoxB1.
            if (this.ListBoxB1.Items.Count > indexB)
            {
                this.ListBoxB1.SelectedIndex = indexB;
            }
            else
            {
                this.ListBoxB1.SelectedIndex = this.ListBoxB1.Items.Count - 1;
            }
        }


        /// <summary>
        /// Deletes the angle/radius handle selected in ListBoxB1.
        /// </summary>
        private void ButtonBdel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Does nothing without a selection in ListBoxB1.
                if (this.ListBoxB1.SelectedIndex < 0)
                    return;

                this.RemoveListBoxB1Item(this.ListBoxB1.SelectedItem.ToString());

                // With no handles of either kind left, the dependent lists and the label are
                // cleared and the drawing is refreshed.
                if (this.ListBoxT1.Items.Count == 0)
                {
                    this.ListBoxT2.Items.Clear();
                    this.ListBoxT3.Items.Clear();
                    this.ListBoxT4.Items.Clear();
                    this.ListBoxT5.Items.Clear();
                    this.LabelT1.Content = "";

                    ReDraw();
                }
                else
                    ShowSelectedHandleA();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Deletes every angle/radius handle, leaving X/Y handles in place.
        /// </summary>
        private void ButtonBdelAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs backwards because each call removes the current item from ListBoxB1.Items.
                for (int i = this.ListBoxB1.Items.Count - 1; i >= 0; i--)
                {
                    RemoveListBoxB1Item(this.ListBoxB1.Items[i].ToString());
                }

                if (this.ListBoxT1.Items.Count == 0)
                {
                    this.ListBoxT2.Items.Clear();
                    this.ListBoxT3.Items.Clear();
                    this.ListBoxT4.Items.Clear();
                    this.ListBoxT5.Items.Clear();
                    this.LabelT1.Content = "";
                }

                // Redraws whether or not handles remain.
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //  調整ハンドルRA  変更
        private void ButtonBchg_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a selected handle there is nothing to change.
                if (this.ListBoxB1.SelectedItem == null)
                    return;

                int id = int.Parse(this.ListBoxB1.SelectedItem.ToString());

                // Only the matching entry's fields are rewritten; the loop breaks after it.
                foreach (var p in this.Adjs)
                {
                    if (id != p.id)
                    {
                        continue;
                    }

                    //  現行RA判定
                    bool cur_a = false, cur_r = false;
                    // Angle and radius membership are read from the current type; TypeAR counts
                    // for both.
                    if (p.adjType == AdjType.TypeA || p.adjType == AdjType.TypeAR)
                        cur_a = true;
                    if (p.adjType == AdjType.TypeR || p.adjType == AdjType.TypeAR)
                        cur_r = true;

                    //  変更後RA判定
                    bool update_a = false, update_r = false;
                    if (this.CheckBoxB1.IsChecked == true)
                        update_a = true;
                    if (this.CheckBoxB2.IsChecked == true)
                        update_r = true;

                    // Links are cleared only when the axis set changes, and then angle (X) and
                    // radius (Y) links are both cleared.
                    if (cur_a != update_a || cur_r != update_r)
                    {
                        //  参照している【接続】のidを初期化する
                        for (int i = 0; i < this.Cxns.Count; i++)
                        {
                            // The X pass leaves the TypeOther fallback to the Y pass that follows.
                            if (this.Cxns[i].ahIdX == p.id)
                            {
                                this.Cxns[i].ahIdX = -1;
                                this.Cxns[i].denomX = 1;
                                this.Cxns[i].numeX = 1;
                            }
                        }
                        for (int i = 0; i < this.Objs.Count; i++)
                        {
                            for (int j = 0; j < this.Objs[i].spt.Count; j++)
                            {
                                for (int k = 0; k < 4; k++)
                                {
                                    if (this.Objs[i].spt[j].ahIdX[k] == p.id)
                                    {
                                        this.Objs[i].spt[j].ahIdX[k] = -1;
                                        this.Objs[i].spt[j].denomX[k] = 1;
                                        this.Objs[i].spt[j].numeX[k] = 1;
                                    }
                                }
                            }
                        }

                        //  参照している【接続】のidを初期化する
                        for (int i = 0; i < this.Cxns.Count; i++)
                        {
                            // Runs after the X pass, so connections left with no links revert to
                            // TypeOther.
                            if (this.Cxns[i].ahIdY == p.id)
                            {
                                this.Cxns[i].ahIdY = -1;
                                this.Cxns[i].denomY = 1;
                                this.Cxns[i].numeY = 1;
                            }
                            if (this.Cxns[i].ahIdX == -1 && this.Cxns[i].ahIdY == -1)
                                this.Cxns[i].adjType = AdjType.TypeOther;
                        }
                        for (int i = 0; i < this.Objs.Count; i++)
                        {
                            for (int j = 0; j < this.Objs[i].spt.Count; j++)
                            {
                                for (int k = 0; k < 4; k++)
                                {
                                    if (this.Objs[i].spt[j].ahIdY[k] == p.id)
                                    {
                                        this.Objs[i].spt[j].ahIdY[k] = -1;
                                        this.Objs[i].spt[j].denomY[k] = 1;
                                        this.Objs[i].spt[j].numeY[k] = 1;
                                    }
                                    // Same fallback for point slots.
                                    if (this.Objs[i].spt[j].ahIdX[k] == -1 && this.Objs[i].spt[j].ahIdY[k] == -1)
                                        this.Objs[i].spt[j].adjType[k] = AdjType.TypeOther;
                                }
                            }
                        }
                    }

                    // With neither box checked the handle becomes TypeOther.
                    p.adjType = AdjType.TypeOther;
                    if (update_a == true && update_r == false)
                        p.adjType = AdjType.TypeA;
                    if (update_a == false && update_r == true)
                        p.adjType = AdjType.TypeR;
                    if (update_a == true && update_r == true)
                        p.adjType = AdjType.TypeAR;

                    double pt_w = this.PathPt.X + this.LeftMergin + this.RightMergin;
                    double pt_h = this.PathPt.Y + this.TopMergin + this.BottomMergin;
                    double pt_r = Math.Sqrt(pt_w * pt_w + pt_h * pt_h) / 2;    //  図形の外接円の半径

                    // B1 is in tenths of a degree, so 450 stores 45°. The stored range is always 0
                    // to 360 regardless of sliders, although B1 itself can go down to −3600.
                    p.initX = SliderB1.Value / 10.0;
                    p.minX = 0;
                    p.maxX = 360;
                    // Radius sliders are per-mille of the circumscribed radius. Example: a radius
                    // of 100 with B4 at 500 stores initY 50; the same mapping gives minY and maxY.
                    p.initY = SliderB4.Value * pt_r / 1000.0;
                    p.minY = SliderB5.Value * pt_r / 1000.0;
                    p.maxY = SliderB6.Value * pt_r / 1000.0;

                    break;
                }

                // Reloads the B editor from the values just stored.
                ShowSelectedHandleB();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
