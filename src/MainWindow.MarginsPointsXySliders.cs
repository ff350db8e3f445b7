/*
 * Edits the margin around a shape's path and manages the user-added points and the adjust-handle
 * sliders. Positions are in path coordinates: the path spans 0..PathPt on each axis, and the
 * margins extend the box to -LeftMergin/-TopMergin and PathPt + RightMergin/BottomMergin.
 * Shrinking a margin pulls every handle in Adjs and every point in Cxns back inside the smaller
 * box before ReDraw. Sliders and text boxes use a 0..1000 scale across that whole box. ListBoxP1
 * holds the point ids and links the list, the sliders and the entries in Cxns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.IO.Compression;

namespace OfficeShapeTool
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Narrows the top margin by five units, never below zero, then clamps what lay in the
        /// removed strip. Example: TopMergin 10 and MerginUnit 2 gives 0, so a point at Y = -8
        /// moves to Y = 0. Like every margin button, it does nothing when MaxObjId is negative or a
        /// background image is set.
        /// </summary>
        private void ButtonTopDec5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MaxObjId < 0) return;
                if (BackgroundImage != null) return;
                // Math.Max keeps the margin non-negative, so -TopMergin is always a valid top edge
                // for the clamps below.
                TopMergin = Math.Max(0.0, TopMergin - MerginUnit * 5.0);
                for (int i = 0; i < Adjs.Count; i++)
                {
                    // Handles of these three kinds store box positions, so their Y values are
                    // raised to the new top edge.
                    if (Adjs[i].adjType == AdjType.TypeX || Adjs[i].adjType == AdjType.TypeY || Adjs[i].adjType == AdjType.TypeXY)
                    {
                        Adjs[i].initY = Math.Max(Adjs[i].initY, -TopMergin);
                        // With CheckBoxA3 checked the handle's range is left alone. Only an
                        // explicit false clamps it, so an indeterminate box also skips the clamp.
                        if (CheckBoxA3.IsChecked==false)
                        {
                            // Both bounds of the range are raised to the edge, so minY <= maxY
                            // still holds after the clamp.
                            Adjs[i].minY = Math.Max(Adjs[i].minY, -TopMergin);
                            Adjs[i].maxY = Math.Max(Adjs[i].maxY, -TopMergin);
                        }
                    }
                    else
                    {
                        // Any other handle kind keeps initY as a distance, capped at half the
                        // diagonal of the full box. Example: PathPt (300,400) with all margins 0
                        // gives w 300, h 400, diagonal 500, cap 250.
                        double w = PathPt.X + LeftMergin + RightMergin;
                        double h = PathPt.Y + TopMergin + BottomMergin;
                        double maxD = Math.Sqrt(w * w + h * h) / 2.0;
                        if (CheckBoxA3.IsChecked == false)
                        {
                            Adjs[i].initY = Math.Min(maxD, Adjs[i].initY);
                        }
                    }
                }
                //ユーザー追加点調整
                for (int i = 0; i < Cxns.Count; i++)
                {
                    // User points are clamped the same way, whatever the checkbox says, so none is
                    // left outside the visible box.
                    Cxns[i].pt.Y =Math.Max(Cxns[i].pt.Y, -TopMergin);
                }
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Widening a margin cannot push anything outside the box, so the increase handlers only
        /// change the margin and redraw.
        /// </summary>
        private void ButtonTopInc5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MaxObjId < 0) return;
                if (BackgroundImage != null) return;
                TopMergin = TopMergin + MerginUnit * 5.0;
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Narrows the right margin by one unit, never below zero. Box-position handles and user
        /// points are pulled in to the new right edge at PathPt.X + RightMergin. Distance-type
        /// handles get the same half-diagonal cap as in the other shrink handlers.
        /// </summary>
        private void ButtonRightDec1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MaxObjId < 0) return;
                if (BackgroundImage != null) return;
                RightMergin = Math.Max(0.0, RightMergin - MerginUnit);
                for (int i = 0; i < Adjs.Count; i++)
                {
                    if (Adjs[i].adjType == AdjType.TypeX || Adjs[i].adjType == AdjType.TypeY || Adjs[i].adjType == AdjType.TypeXY)
                    {
                        // Math.Min lowers X values beyond the new right edge and leaves values
                        // inside it unchanged.
                        Adjs[i].initX = Math.Min(Adjs[i].initX, PathPt.X+ RightMergin);
                        if (CheckBoxA3.IsChecked == false)
                        {
                            Adjs[i].minX = Math.Min(Adjs[i].minX, PathPt.X + RightMergin);
                            Adjs[i].maxX = Math.Min(Adjs[i].maxX, PathPt.X + RightMergin);
                        }
                    }
                    else
                    {
                        // The diagonal is recomputed from the already reduced margin, so the cap
                        // shrinks together with the box.
                        double w = PathPt.X + LeftMergin + RightMergin;
                        double h = PathPt.Y + TopMergin + BottomMergin;
                        double maxD = Math.Sqrt(w * w + h * h) / 2.0;
                        if (CheckBoxA3.IsChecked == false)
                        {
                            Adjs[i].initY = Math.Min(maxD, Adjs[i].initY);
                        }
                    }
                }
                //ユーザー追加点調整
                for (int i = 0; i < Cxns.Count; i++)
                {
                    // Example: PathPt.X 200 with RightMergin cut from 10 to 5 moves a point at X
                    // 208 to 205.
                    Cxns[i].pt.X = Math.Min(Cxns[i].pt.X, PathPt.X + RightMergin);
                }
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void ButtonRightInc1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MaxObjId < 0) return;
                if (BackgroundImage != null) return;
                RightMergin = RightMergin + MerginUnit;
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Same as the one-unit right shrink, with a step of five units, still never below zero.
        /// </summary>
        private void ButtonRightDec5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MaxObjId < 0) return;
                if (BackgroundImage != null) return;
                RightMergin = Math.Max(0.0, RightMergin - MerginUnit * 5.0);
                for (int i = 0; i < Adjs.Count; i++)
                {
                    if (Adjs[i].adjType == AdjType.TypeX || Adjs[i].adjType == AdjType.TypeY || Adjs[i].adjType == AdjType.TypeXY)
                    {
                        Adjs[i].initX = Math.Min(Adjs[i].initX, PathPt.X + RightMergin);
                        if (CheckBoxA3.IsChecked == false)
                        {
                            Adjs[i].minX = Math.Min(Adjs[i].minX, PathPt.X + RightMergin);
                            Adjs[i].maxX = Math.Min(Adjs[i].maxX, PathPt.X + RightMergin);
                        }
                    }
                    else
                    {
                        double w = PathPt.X + LeftMergin + RightMergin;
                        double h = PathPt.Y + TopMergin + BottomMergin;
                        double maxD = Math.Sqrt(w * w + h * h) / 2.0;
                        if (CheckBoxA3.IsChecked == false)
                        {
                            Adjs[i].initY = Math.Min(maxD, Adjs[i].initY);
                        }
                    }
                }
                //ユーザー追加点調整
                for (int i = 0; i < Cxns.Count; i++)
                {
                    Cxns[i].pt.X = Math.Min(Cxns[i].pt.X, PathPt.X + RightMergin);
                }
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Widens the right margin by five units. Nothing needs clamping because the box only
        /// grows.
        /// </summary>
        private void ButtonRightInc5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MaxObjId < 0) return;
                if (BackgroundImage != null) return;
                RightMergin = RightMergin + MerginUnit * 5.0;
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Narrows the bottom margin by one unit, never below zero, and lowers Y values below the
        /// new bottom edge at PathPt.Y + BottomMergin.
        /// </summary>
        private void ButtonBottomDec1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MaxObjId < 0) return;
                if (BackgroundImage != null) return;
                BottomMergin = Math.Max(0.0, BottomMergin - MerginUnit);
                for (int i = 0; i < Adjs.Count; i++)
                {
                    if (Adjs[i].adjType == AdjType.TypeX || Adjs[i].adjType == AdjType.TypeY || Adjs[i].adjType == AdjType.TypeXY)
                    {
                        // The bottom edge includes the path height, unlike the top edge, which
                        // depends only on the margin.
                        Adjs[i].initY = Math.Min(Adjs[i].initY, PathPt.Y + BottomMergin);
                        if (CheckBoxA3.IsChecked == false)
                        {
                            Adjs[i].minY = Math.Min(Adjs[i].minY, PathPt.Y + BottomMergin);
                            Adjs[i].maxY = Math.Min(Adjs[i].maxY, PathPt.Y + BottomMergin);
                        }
                    }
                    else
                    {
                        double w = PathPt.X + LeftMergin + RightMergin;
                        double h = PathPt.Y + TopMergin + BottomMergin;
                        double maxD = Math.Sqrt(w * w + h * h) / 2.0;
                        if (CheckBoxA3.IsChecked == false)
                        {
                            Adjs[i].initY = Math.Min(maxD, Adjs[i].initY);
                        }
                    }
                }
                //ユーザー追加点調整
                for (int i = 0; i < Cxns.Count; i++)
                {
                    // Example: PathPt.Y 100 with BottomMergin now 0 moves a point at Y 104 to Y
                    // 100.
                    Cxns[i].pt.Y = Math.Min(Cxns[i].pt.Y, PathPt.Y + BottomMergin);
                }
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void ButtonBottomInc1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MaxObjId < 0) return;
                if (BackgroundImage != null) return;
                BottomMergin = BottomMergin + MerginUnit;
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Five-unit version of the bottom shrink, with the same clamping of handles, ranges and
        /// user points.
        /// </summary>
        private void ButtonBottomDec5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MaxObjId < 0) return;
                if (BackgroundImage != null) return;
                BottomMergin = Math.Max(0.0, BottomMergin - MerginUnit * 5.0);
                for (int i = 0; i < Adjs.Count; i++)
                {
                    if (Adjs[i].adjType == AdjType.TypeX || Adjs[i].adjType == AdjType.TypeY || Adjs[i].adjType == AdjType.TypeXY)
                    {
                        Adjs[i].initY = Math.Min(Adjs[i].initY, PathPt.Y + BottomMergin);
                        if (CheckBoxA3.IsChecked == false)
                        {
                            Adjs[i].minY = Math.Min(Adjs[i].minY, PathPt.Y + BottomMergin);
                            Adjs[i].maxY = Math.Min(Adjs[i].maxY, PathPt.Y + BottomMergin);
                        }
                    }
                    else
                    {
                        double w = PathPt.X + LeftMergin + RightMergin;
                        double h = PathPt.Y + TopMergin + BottomMergin;
                        double maxD = Math.Sqrt(w * w + h * h) / 2.0;
                        if (CheckBoxA3.IsChecked == false)
                        {
                            Adjs[i].initY = Math.Min(maxD, Adjs[i].initY);
                        }
                    }
                }
                //ユーザー追加点調整
                for (int i = 0; i < Cxns.Count; i++)
                {
                    Cxns[i].pt.Y = Math.Min(Cxns[i].pt.Y, PathPt.Y + BottomMergin);
                }
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void ButtonBottomInc5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MaxObjId < 0) return;
                if (BackgroundImage != null) return;
                BottomMergin = BottomMergin + MerginUnit * 5.0;
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Narrows the left margin by one unit, never below zero. X values are raised to
        /// -LeftMergin, mirroring the top-margin handler on the other axis.
        /// </summary>
        private void ButtonLeftDec1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MaxObjId < 0) return;
                if (BackgroundImage != null) return;
                LeftMergin = Math.Max(0.0, LeftMergin - MerginUnit);
                for (int i = 0; i < Adjs.Count; i++)
                {
                    if (Adjs[i].adjType == AdjType.TypeX || Adjs[i].adjType == AdjType.TypeY || Adjs[i].adjType == AdjType.TypeXY)
                    {
                        // The left edge is negative because path X = 0 lies at the inner side of
                        // the margin.
                        Adjs[i].initX = Math.Max(Adjs[i].initX, -LeftMergin);
                        if (CheckBoxA3.IsChecked == false)
                        {
                            Adjs[i].minX = Math.Max(Adjs[i].minX, -LeftMergin);
                            Adjs[i].maxX = Math.Max(Adjs[i].maxX, -LeftMergin);
                        }
                    }
                    else
                    {
                        double w = PathPt.X + LeftMergin + RightMergin;
                        double h = PathPt.Y + TopMergin + BottomMergin;
                        double maxD = Math.Sqrt(w * w + h * h) / 2.0;
                        if (CheckBoxA3.IsChecked == false)
                        {
                            Adjs[i].initY = Math.Min(maxD, Adjs[i].initY);
                        }
                    }
                }
                //ユーザー追加点調整
                for (int i = 0; i < Cxns.Count; i++)
                {
                    // Example: LeftMergin cut to 3 moves a point at X -6 to X -3.
                    Cxns[i].pt.X = Math.Max(Cxns[i].pt.X, -LeftMergin);
                }
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void ButtonLeftInc1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MaxObjId < 0) return;
                if (BackgroundImage != null) return;
                LeftMergin = LeftMergin + MerginUnit;
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Five-unit version of the left shrink.
        /// </summary>
        private void ButtonLeftDec5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MaxObjId < 0) return;
                if (BackgroundImage != null) return;
                LeftMergin = Math.Max(0.0, LeftMergin - MerginUnit * 5.0);
                for (int i = 0; i < Adjs.Count; i++)
                {
                    if (Adjs[i].adjType == AdjType.TypeX || Adjs[i].adjType == AdjType.TypeY || Adjs[i].adjType == AdjType.TypeXY)
                    {
                        Adjs[i].initX = Math.Max(Adjs[i].initX, -LeftMergin);
                        if (CheckBoxA3.IsChecked == false)
                        {
                            Adjs[i].minX = Math.Max(Adjs[i].minX, -LeftMergin);
                            Adjs[i].maxX = Math.Max(Adjs[i].maxX, -LeftMergin);
                        }
                    }
                    else
                    {
                        double w = PathPt.X + LeftMergin + RightMergin;
                        double h = PathPt.Y + TopMergin + BottomMergin;
                        double maxD = Math.Sqrt(w * w + h * h) / 2.0;
                        if (CheckBoxA3.IsChecked == false)
                        {
                            Adjs[i].initY = Math.Min(maxD, Adjs[i].initY);
                        }
                    }
                }
                //ユーザー追加点調整
                for (int i = 0; i < Cxns.Count; i++)
                {
                    Cxns[i].pt.X = Math.Max(Cxns[i].pt.X, -LeftMergin);
                }
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Widens the left margin by five units and redraws. Existing coordinates stay valid
        /// because the origin is the path's own corner.
        /// </summary>
        private void ButtonLeftInc5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MaxObjId < 0) return;
                if (BackgroundImage != null) return;
                LeftMergin = LeftMergin + MerginUnit * 5.0;
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Rejects typed text with none of the characters digit, dot, minus or plus. The pattern is
        /// not anchored, so any input holding at least one of them is accepted whole.
        /// </summary>
        private void TextBoxP1_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !new Regex("[0-9.\\-\\+]").IsMatch(e.Text);
        }

        /// <summary>
        /// On Return, focus goes briefly to the slider and back. The text box then runs whatever it
        /// does on losing focus, and the user can keep typing in it.
        /// </summary>
        private void TextBoxP1_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SliderP1.Focus();
                TextBoxP1.Focus();
            }
        }

        private void TextBoxP2_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SliderP2.Focus();
                TextBoxP2.Focus();
            }
        }

        private void TextBoxP3_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SliderP3.Focus();
                TextBoxP3.Focus();
            }
        }


        /// <summary>
        /// Selecting another point loads its position into the P sliders and redraws. Errors are
        /// reported in a message box instead of escaping the event.
        /// </summary>
        private void ListBoxP1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ShowSelectedPoint();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Adds a user point at the center of the full box, margins included, and selects it. It
        /// does nothing while Header is empty.
        /// </summary>
        private void ButtonPadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Header == "") return;
                SpCxns ui = new SpCxns();
                ui.ang = 0;
                // The pre-increment advances the shared MaxGdId before use, so each new point gets
                // an id above any given out before.
                ui.id = ++MaxGdId;
                ui.adjType = AdjType.TypeOther;
                // Center in path coordinates: half the full width minus the left margin. Example:
                // PathPt.X 200, LeftMergin 20, RightMergin 40 gives 260 / 2 - 20 = 110.
                ui.pt.X = (PathPt.X + LeftMergin + RightMergin) / 2.0 - LeftMergin;
                ui.pt.Y = (PathPt.Y + TopMergin + BottomMergin) / 2.0 - TopMergin;
                // New points start with ratios of 1/1 and no linked handle ids (-1).
                ui.numeX = ui.numeY = ui.denomX = ui.denomY = 1;
                ui.ahIdX = ui.ahIdY = -1;
                // Cxns and ListBoxP1 are kept in step: the list box shows the ids, and other
                // handlers look points up by parsing them.
                Cxns.Add(ui);
                ListBoxP1.Items.Add(ui.id);
                // Changing the selection also fires ListBoxP1_SelectionChanged. The explicit
                // ShowSelectedPoint below then runs the same refresh once more.
                ListBoxP1.SelectedIndex = ListBoxP1.Items.Count - 1;
                ListBoxP1.ScrollIntoView(ListBoxP1.SelectedItem);
                ShowSelectedPoint();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Deletes the selected point from Cxns and the list box, then selects the item now at the
        /// same index, or the last one if the deleted item was last.
        /// </summary>
        private void ButtonPdel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The index is saved before removal so the selection can go back to the same
                // position afterwards.
                int n = ListBoxP1.SelectedIndex;
                if (n < 0) return;
                // The list box item is an id, and its string form is parsed back to find the
                // matching point.
                int id = int.Parse(ListBoxP1.SelectedItem.ToString());
                foreach (SpCxns ui in Cxns)
                {
                    if (id == ui.id)
                    {
                        Cxns.Remove(ui);
                        // The break matters: going on with the foreach after Remove would throw,
                        // because the list was changed during enumeration.
                        break;
                    }
                }
                ListBoxP1.Items.Remove(ListBoxP1.SelectedItem);
                if (ListBoxP1.Items.Count > n) ListBoxP1.SelectedIndex = n;
                else ListBoxP1.SelectedIndex = ListBoxP1.Items.Count - 1;
                ListBoxP1.ScrollIntoView(ListBoxP1.SelectedItem);
                // With the list empty there is no point to show, so the canvas is only redrawn.
                if (ListBoxP1.Items.Count == 0) ReDraw();
                else ShowSelectedPoint();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Clears all user points by putting a new, empty list in place of Cxns. MaxGdId is not
        /// reset, so later points keep getting higher ids.
        /// </summary>
        private void ButtonPdelAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cxns = new List<SpCxns>();
                ListBoxP1.Items.Clear();
                ListBoxP1.SelectedIndex = -1;
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes the P slider values back into the selected point. This reverses the mapping in
        /// ShowSelectedPoint.
        /// </summary>
        private void ButtonPchg_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ListBoxP1.SelectedItem == null) return;
                int id = int.Parse(ListBoxP1.SelectedItem.ToString());
                foreach (SpCxns ui in Cxns)
                {
                    if (id == ui.id)
                    {
                        // Slider 0..1000 maps across the full box, shifted so 0 is the outer left
                        // edge. Example: slider 500, width 260, LeftMergin 20 gives 500 * 260 /
                        // 1000 - 20 = 110.
                        ui.pt.X = SliderP1.Value * (PathPt.X + LeftMergin + RightMergin) / 1000.0 - LeftMergin;
                        ui.pt.Y = SliderP2.Value * (PathPt.Y + TopMergin + BottomMergin) / 1000.0 - TopMergin;
                        // SliderP3 holds tenths of a degree, and the stored angle is in 60000ths
                        // of a degree, so the factor is 6000. Example: slider 900 gives 5,400,000.
                        // The cast to long drops any fraction.
                        ui.ang = (long)(SliderP3.Value * 6000.0);
                        break;
                    }
                }
                ShowSelectedPoint();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Loads the selected point into the three P sliders and their text boxes, then redraws.
        /// Exceptions go to the calling handler, which shows them.
        /// </summary>
        public void ShowSelectedPoint()
        {
            try
            {
                // With no selection there is nothing to load, so only the redraw is done.
                if (ListBoxP1.SelectedItem == null)
                {
                    ReDraw();
                    return;
                }
                Point pt = new Point();
                // If no point in Cxns has the selected id, the defaults stay in use and the
                // sliders show position (0,0) at angle 0.
                double ang = 0;
                int id = int.Parse(ListBoxP1.SelectedItem.ToString());
                foreach (SpCxns ui in Cxns)
                {
                    if (id == ui.id)
                    {
                        // Converts 60000ths of a degree back to degrees. Example: 5,400,000 gives
                        // 90.0.
                        ang = ui.ang / 60000.0;
                        pt = ui.pt;
                        break;
                    }
                }
                // Inverse of the mapping in ButtonPchg_Click. Example: X 110, LeftMergin 20, full
                // width 260 gives 1000 * 130 / 260 = 500, shown as "50.0", a percentage of the
                // box.
                SliderP1.Value = 1000.0 * (pt.X + LeftMergin) / (PathPt.X + LeftMergin + RightMergin);
                TextBoxP1.Text = string.Format("{0:##0.0}", SliderP1.Value / 10.0);
                SliderP2.Value = 1000.0 * (pt.Y + TopMergin) / (PathPt.Y + TopMergin + BottomMergin);
                TextBoxP2.Text = string.Format("{0:##0.0}", SliderP2.Value / 10.0);
                // Setting the slider values also fires their ValueChanged handlers, which move the
                // guide lines to match.
                SliderP3.Value = ang * 10.0;
                TextBoxP3.Text = string.Format("{0:##0.0}", ang);
                ReDraw();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Moves the vertical guide line to the slider's fraction of the frame width. Example: 250
        /// on a frame 400 wide puts it at X 100.
        /// </summary>
        private void SliderP1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LineX.X1 = LineX.X2 = (SliderP1.Value / 1000.0) * Waku.Width;
        }

        private void SliderP2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LineY.Y1 = LineY.Y2 = (SliderP2.Value / 1000.0) * Waku.Height;
        }
        private void SliderP3_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }
        /// <summary>
        /// Keeps the order SliderA2 &lt;= SliderA1 &lt;= SliderA3 and moves the vertical guide line
        /// to SliderA1's position. The value is clamped to 0..1000 first, so values outside that
        /// scale pin the line to the frame edge.
        /// </summary>
        private void SliderA1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LineX.X1 = LineX.X2 = (Math.Min(Math.Max(0.0, SliderA1.Value), 1000.0) / 1000.0) * Waku.Width;
            // Assigning the other sliders fires their own handlers. They copy this value and put
            // the line at the same place, so the result does not change.
            if (SliderA2.Value > SliderA1.Value) SliderA2.Value = SliderA1.Value;
            if (SliderA3.Value < SliderA1.Value) SliderA3.Value = SliderA1.Value;
        }
        /// <summary>
        /// Moves the line for SliderA2 and pushes SliderA1 and SliderA3 up when it goes above them,
        /// keeping SliderA2 the smallest of the three.
        /// </summary>
        private void SliderA2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LineX.X1 = LineX.X2 = (Math.Min(Math.Max(0.0, SliderA2.Value), 1000.0) / 1000.0) * Waku.Width;
            if (SliderA2.Value > SliderA1.Value) SliderA1.Value = SliderA2.Value;
            if (SliderA2.Value > SliderA3.Value) SliderA3.Value = SliderA2.Value;
        }
        /// <summary>
        /// Moves the line for SliderA3 and pulls SliderA1 and SliderA2 down when it goes below
        /// them, keeping SliderA3 the largest.
        /// </summary>
        private void SliderA3_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LineX.X1 = LineX.X2 = (Math.Min(Math.Max(0.0, SliderA3.Value), 1000.0) / 1000.0) * Waku.Width;
            if (SliderA3.Value < SliderA1.Value) SliderA1.Value = SliderA3.Value;
            if (SliderA3.Value < SliderA2.Value) SliderA2.Value = SliderA3.Value;
        }
        /// <summary>
        /// Same rule on the Y axis: SliderA5 &lt;= SliderA4 &lt;= SliderA6, with the horizontal
        /// guide line placed at SliderA4's fraction of the frame height.
        /// </summary>
        private void SliderA4_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LineY.Y1 = LineY.Y2 = (Math.Min(Math.Max(0.0, SliderA4.Value), 1000.0) / 1000.0) * Waku.Height;
            if (SliderA5.Value > SliderA4.Value) SliderA5.Value = SliderA4.Value;
            if (SliderA6.Value < SliderA4.Value) SliderA6.Value = SliderA4.Value;
        }
        /// <summary>
        /// Moves the horizontal line for SliderA5 and raises SliderA4 and SliderA6 when SliderA5
        /// passes them.
        /// </summary>
        private void SliderA5_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LineY.Y1 = LineY.Y2 = (Math.Min(Math.Max(0.0, SliderA5.Value), 1000.0) / 1000.0) * Waku.Height;
            if (SliderA5.Value > SliderA4.Value) SliderA4.Value = SliderA5.Value;
            if (SliderA5.Value > SliderA6.Value) SliderA6.Value = SliderA5.Value;
        }
        /// <summary>
        /// Moves the horizontal line for SliderA6 and lowers SliderA4 and SliderA5 when SliderA6
        /// drops below them.
        /// </summary>
        private void SliderA6_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LineY.Y1 = LineY.Y2 = (Math.Min(Math.Max(0.0, SliderA6.Value), 1000.0) / 1000.0) * Waku.Height;
            if (SliderA6.Value < SliderA4.Value) SliderA4.Value = SliderA6.Value;
            if (SliderA6.Value < SliderA5.Value) SliderA5.Value = SliderA6.Value;
        }
        /// <summary>
        /// Focusing a text box shows the guide line for its slider, using the same clamped mapping
        /// as the slider handler.
        /// </summary>
        private void TextBoxA1_GotFocus(object sender, RoutedEventArgs e)
        {
            LineX.X1 = LineX.X2 = (Math.Min(Math.Max(0.0, SliderA1.Value), 1000.0) / 1000.0) * Waku.Width;
        }
        private void TextBoxA2_GotFocus(object sender, RoutedEventArgs e)
        {
            LineX.X1 = LineX.X2 = (Math.Min(Math.Max(0.0, SliderA2.Value), 1000.0) / 1000.0) * Waku.Width;
        }
        private void TextBoxA3_GotFocus(object sender, RoutedEventArgs e)
        {
            LineX.X1 = LineX.X2 = (Math.Min(Math.Max(0.0, SliderA3.Value), 1000.0) / 1000.0) * Waku.Width;
        }
        private void TextBoxA4_GotFocus(object sender, RoutedEventArgs e)
        {
            LineY.Y1 = LineY.Y2 = (Math.Min(Math.Max(0.0, SliderA4.Value), 1000.0) / 1000.0) * Waku.Height;
        }
        private void TextBoxA5_GotFocus(object sender, RoutedEventArgs e)
        {
            LineY.Y1 = LineY.Y2 = (Math.Min(Math.Max(0.0, SliderA5.Value), 1000.0) / 1000.0) * Waku.Height;
        }
        private void TextBoxA6_GotFocus(object sender, RoutedEventArgs e)
        {
            LineY.Y1 = LineY.Y2 = (Math.Min(Math.Max(0.0, SliderA6.Value), 1000.0) / 1000.0) * Waku.Height;
        }
        /// <summary>
        /// Same focus round-trip on Return as the P text boxes, for each of the six A text boxes.
        /// </summary>
        private void TextBoxA1_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SliderA1.Focus();
                TextBoxA1.Focus();
            }
        }

        private void TextBoxA2_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SliderA2.Focus();
                TextBoxA2.Focus();
            }
        }

        private void TextBoxA3_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SliderA3.Focus();
                TextBoxA3.Focus();
            }
        }

        private void TextBoxA4_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SliderA4.Focus();
                TextBoxA4.Focus();
            }
        }

        private void TextBoxA5_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SliderA5.Focus();
                TextBoxA5.Focus();
            }
        }

        private void TextBoxA6_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SliderA6.Focus();
                TextBoxA6.Focus();
            }
        }
        /// <summary>
        /// Checked widens SliderA2, A3, A5 and A6 to -10000..10000 so they can reach outside the
        /// box. SliderA1 and SliderA4 keep their ranges. Unchecked puts all six back to 0..1000,
        /// and the sliders bring values outside that range back into it.
        /// </summary>
        private void CheckBoxA3_Change(bool isOn)
        {
            if (isOn)
            {
                // While checked, the margin-shrink handlers also leave the handles' min/max ranges
                // unclamped.
                SliderA2.Minimum = -10000;
                SliderA2.Maximum = 10000;
                SliderA3.Minimum = -10000;
                SliderA3.Maximum = 10000;
                SliderA5.Minimum = -10000;
                SliderA5.Maximum = 10000;
                SliderA6.Minimum = -10000;
                SliderA6.Maximum = 10000;
            }
            else
            {
                SliderA1.Minimum = 0;
                SliderA1.Maximum = 1000;
                SliderA2.Minimum = 0;
                SliderA2.Maximum = 1000;
                SliderA3.Minimum = 0;
                SliderA3.Maximum = 1000;
                SliderA4.Minimum = 0;
                SliderA4.Maximum = 1000;
                SliderA5.Minimum = 0;
                SliderA5.Maximum = 1000;
                SliderA6.Minimum = 0;
                SliderA6.Maximum = 1000;
            }
        }
        private void CheckBoxA3_Checked(object sender, RoutedEventArgs e)
        {
            CheckBoxA3_Change(true);
        }

        private void CheckBoxA3_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBoxA3_Change(false);
        }
        /// <summary>
        /// Refreshes the selected adjust handle only while the third tab (index 2) is active, so
        /// selection changes made while another tab is showing do not redraw it.
        /// </summary>
        private void ListBoxA1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (TabControl1.SelectedIndex == 2)
                {
                    ShowSelectedHandleA();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
