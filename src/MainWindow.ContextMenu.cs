/*
 * Context-menu commands for MainWindow that act on entries whose points IsWithinArea accepts. Item
 * 1 moves matching entries from ListBoxT2 to ListBoxT3 (RadioButtonT1, Cxns) or from ListBoxT4 to
 * ListBoxT5 (RadioButtonT2, Objs path points) and repaints their markers lime. Item 2 moves them
 * back and repaints them black, or light sky blue for points 1 and 2 of a Bezier segment. Item 3
 * opens a RatioDialog and writes the entered fractions into the matching Cxns elements or path
 * points. Each command does nothing unless ListBoxT1 has a selection, then ends by taking
 * SelectArea off Canvas1 and setting SelectAreaSt to (-1, -1), with any exception shown in an
 * error box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OfficeShapeTool
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Forwards to ContextMenuItem1_ClickFunc, which does the work without needing the sender
        /// or event arguments.
        /// </summary>
        private void ContextMenuItem1_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuItem1_ClickFunc();
        }
        /// <summary>
        /// Moves each listed entry whose point lies in the area into the second list of the active
        /// mode, keeps the source list's selection near where it was, sorts the target list and
        /// marks each moved point lime on the canvas.
        /// </summary>
        private void ContextMenuItem1_ClickFunc()
        {
            try
            {
                // With nothing selected in ListBoxT1 the command returns at once, and the select
                // area stays on the canvas because the cleanup at the end is skipped.
                if (ListBoxT1.SelectedItem == null)
                {
                    return;
                }
                if (RadioButtonT1.IsChecked == true && ListBoxT2.Items.Count > 0)
                {
                    int orgIndex = ListBoxT2.SelectedIndex;
                    // The items are copied first because the loop below removes entries from
                    // ListBoxT2.Items, and WPF throws if a collection changes while it is being
                    // enumerated.
                    List<object> lsItems = new List<object>();
                    foreach (object item in ListBoxT2.Items)
                    {
                        lsItems.Add(item);
                    }
                    foreach (var item in lsItems)
                    {
                        // An entry matches a Cxns element by comparing the text of the item with
                        // the text of its id; break stops at the first match, so an item is moved
                        // and drawn at most once even when several elements share an id.
                        foreach (SpCxns spCxns in Cxns)
                        {
                            if (item.ToString() == spCxns.id.ToString() && IsWithinArea(spCxns.pt))
                            {
                                ListBoxT3.Items.Add(item);
                                // Selecting each moved item in turn leaves the last one moved
                                // selected in ListBoxT3, which is scrolled to below.
                                ListBoxT3.SelectedItem = item;
                                ListBoxT2.Items.Remove(item);
                                DrawRect(spCxns.pt, Brushes.Lime);
                                break;
                            }
                        }
                    }
                    // Restores the old selection position, clamped to the shrunken list: with
                    // orgIndex 5 and four items left, index 3 is selected. An orgIndex of -1 stays
                    // -1, and an emptied list also gets -1.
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
                    // An empty property name sorts the items by their own values, ascending, so
                    // moved items take their ordered place instead of staying at the end.
                    ListBoxT3.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("", System.ComponentModel.ListSortDirection.Ascending));
                    // Scrolling comes after the sort, so the view reaches the selected item's
                    // sorted position.
                    ListBoxT3.ScrollIntoView(ListBoxT3.SelectedItem);
                }
                if (RadioButtonT2.IsChecked == true && ListBoxT4.Items.Count > 0)
                {
                    int orgIndex = ListBoxT4.SelectedIndex;
                    List<object> lsItems = new List<object>();
                    foreach (object item in ListBoxT4.Items)
                    {
                        lsItems.Add(item);
                    }
                    foreach (var item in lsItems)
                    {
                        string work = item.ToString();
                        // The item text is a fixed-width key. Character 0 is skipped, 1-2 give the
                        // shape index, 3-5 the segment index and 6 the point index. For example,
                        // "P010032" gives objIndex 1, sptIndex 3 and ptIndex 2. A key shorter
                        // than 7 characters, or one with non-digits in those places, throws and is
                        // reported below.
                        int objIndex = int.Parse(work.Substring(1, 2));
                        int sptIndex = int.Parse(work.Substring(3, 3));
                        int ptIndex = int.Parse(work.Substring(6, 1));
                        // The parsed indices go straight into Objs, spt and pt; an index outside
                        // any of them throws and ends the whole command, leaving moves already
                        // made in place.
                        if (IsWithinArea(Objs[objIndex].spt[sptIndex].pt[ptIndex]))
                        {
                            DrawRect(Objs[objIndex].spt[sptIndex].pt[ptIndex], Brushes.Lime);
                            ListBoxT5.Items.Add(item);
                            ListBoxT5.SelectedItem = item;
                            ListBoxT4.Items.Remove(item);
                        }
                    }
                    // Same clamping as for ListBoxT2: the old index is kept if it still exists,
                    // otherwise the last item, or -1 when the list is empty.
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
                    ListBoxT5.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("", System.ComponentModel.ListSortDirection.Ascending));
                    ListBoxT5.ScrollIntoView(ListBoxT5.SelectedItem);
                }
                // Clearing the selection rectangle runs whichever mode was active; Remove is only
                // called when SelectArea is currently a child of Canvas1.
                if (Canvas1.Children.IndexOf(SelectArea) >= 0)
                {
                    Canvas1.Children.Remove(SelectArea);
                }
                // Both coordinates of the area's start point are set to -1 after every command
                // that gets past the ListBoxT1 check.
                this.SelectAreaSt.X = this.SelectAreaSt.Y = -1;
            }
            catch (Exception ex)
            {
                // An exception from parsing, indexing or drawing lands here; work done before it
                // stays applied and the area cleanup above is skipped.
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void ContextMenuItem2_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuItem2_ClickFunc();
        }
        /// <summary>
        /// Mirror of ContextMenuItem1_ClickFunc: entries in the area move from ListBoxT3 back to
        /// ListBoxT2 and from ListBoxT5 back to ListBoxT4, and their markers are repainted in the
        /// non-selected colours.
        /// </summary>
        private void ContextMenuItem2_ClickFunc()
        {
            try
            {
                if (ListBoxT1.SelectedItem == null)
                {
                    return;
                }
                if (RadioButtonT1.IsChecked == true && ListBoxT3.Items.Count > 0)
                {
                    int orgIndex = ListBoxT3.SelectedIndex;
                    // Copied for the same reason as in the first command, since entries are
                    // removed from ListBoxT3 inside the loop.
                    List<object> lsItems = new List<object>();
                    foreach (object item in ListBoxT3.Items)
                    {
                        lsItems.Add(item);
                    }
                    foreach (var item in lsItems)
                    {
                        foreach (SpCxns spCxns in Cxns)
                        {
                            if (item.ToString() == spCxns.id.ToString() && IsWithinArea(spCxns.pt))
                            {
                                ListBoxT2.Items.Add(item);
                                ListBoxT2.SelectedItem = item;
                                ListBoxT3.Items.Remove(item);
                                // Black is the marker colour given to a Cxns point once it leaves
                                // ListBoxT3, replacing the lime drawn when it was moved in.
                                DrawRect(spCxns.pt, Brushes.Black);
                                break;
                            }
                        }
                    }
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
                    ListBoxT2.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("", System.ComponentModel.ListSortDirection.Ascending));
                    ListBoxT2.ScrollIntoView(ListBoxT2.SelectedItem);
                }
                if (RadioButtonT2.IsChecked == true && ListBoxT5.Items.Count > 0)
                {
                    int orgIndex = ListBoxT5.SelectedIndex;
                    List<object> lsItems = new List<object>();
                    foreach (object item in ListBoxT5.Items)
                    {
                        lsItems.Add(item);
                    }
                    foreach (var item in lsItems)
                    {
                        string work = item.ToString();
                        int objIndex = int.Parse(work.Substring(1, 2));
                        int sptIndex = int.Parse(work.Substring(3, 3));
                        int ptIndex = int.Parse(work.Substring(6, 1));
                        if (IsWithinArea(Objs[objIndex].spt[sptIndex].pt[ptIndex]))
                        {
                            // Points 1 and 2 of a segment whose type is Type.TypeBezier get light
                            // sky blue; point 0, and any point of a segment of another type, gets
                            // black. For key "P010032" on a Bezier segment, ptIndex is 2, so the
                            // marker turns light sky blue.
                            if ((ptIndex == 1 || ptIndex == 2) && Objs[objIndex].spt[sptIndex].type == Type.TypeBezier)
                            {
                                DrawRect(Objs[objIndex].spt[sptIndex].pt[ptIndex], Brushes.LightSkyBlue);
                            }
                            else
                            {
                                DrawRect(Objs[objIndex].spt[sptIndex].pt[ptIndex], Brushes.Black);
                            }
                            ListBoxT4.Items.Add(item);
                            ListBoxT4.SelectedItem = item;
                            ListBoxT5.Items.Remove(item);
                        }
                    }
                    // Same clamping rule as above, applied to ListBoxT5 after its entries are
                    // removed.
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
                    ListBoxT4.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("", System.ComponentModel.ListSortDirection.Ascending));
                    ListBoxT4.ScrollIntoView(ListBoxT4.SelectedItem);
                }
                if (Canvas1.Children.IndexOf(SelectArea) >= 0)
                {
                    Canvas1.Children.Remove(SelectArea);
                }
                this.SelectAreaSt.X = this.SelectAreaSt.Y = -1;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void ContextMenuItem3_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuItem3_ClickFunc();
        }
        /// <summary>
        /// Edits the four fraction values of selected entries in the area. Only items already in
        /// ListBoxT3 or ListBoxT5 are considered, and nothing changes unless the dialog returns
        /// true.
        /// </summary>
        private void ContextMenuItem3_ClickFunc()
        {
            try
            {
                if (ListBoxT1.SelectedItem == null)
                {
                    return;
                }
                // ListBoxT1's selected item must be the text of an integer; GetAdjById turns that
                // id into an index into Adjs, whose adjType is handed to the dialog.
                int selId = int.Parse(ListBoxT1.SelectedItem.ToString());
                SpAdjs wkAdjs = Adjs[this.GetAdjById(selId)];
                // Defaults for the dialog: when more than one entry is affected it opens at 1/1
                // for both axes, since no single entry's values can be shown.
                int numeX = 1, denomX = 1, numeY = 1, denomY = 1;
                if (RadioButtonT1.IsChecked == true && ListBoxT3.Items.Count > 0)
                {
                    // Collects, without removing anything, the ListBoxT3 entries whose Cxns point
                    // lies in the area; iterating Items directly works here because the list is
                    // not changed.
                    List<object> lsItems = new List<object>();
                    foreach (object item in ListBoxT3.Items)
                    {
                        foreach (SpCxns spCxns in Cxns)
                        {
                            if (item.ToString() == spCxns.id.ToString() && IsWithinArea(spCxns.pt))
                            {
                                lsItems.Add(item);
                                break;
                            }
                        }
                    }
                    if (lsItems.Count > 0)
                    {
                        // With exactly one entry, the dialog is prefilled from a Cxns element.
                        // cxnsIndex starts at 0, but the loop finds the first element whose id
                        // text equals the entry's, which exists because the entry was matched
                        // against Cxns just above.
                        if (lsItems.Count == 1)
                        {
                            int cxnsIndex = 0;
                            for (int i = 0; i < Cxns.Count; i++)
                            {
                                if (lsItems[0].ToString() == Cxns[i].id.ToString())
                                {
                                    cxnsIndex = i;
                                    break;
                                }
                            }
                            numeX = Cxns[cxnsIndex].numeX;
                            denomX = Cxns[cxnsIndex].denomX;
                            numeY = Cxns[cxnsIndex].numeY;
                            denomY = Cxns[cxnsIndex].denomY;
                        }
                        RatioDialog window = new RatioDialog(wkAdjs.adjType, numeX, denomX, numeY, denomY);
                        window.Owner = Window.GetWindow(this);
                        // Only a true result from ShowDialog writes back; cancelling leaves Cxns
                        // unchanged.
                        if (window.ShowDialog() == true)
                        {
                            (numeX, denomX, numeY, denomY) = window.GetValues();
                            // Every collected entry gets the same four values; for each item only
                            // the first Cxns element with its id text is updated.
                            foreach (var item in lsItems)
                            {
                                for (int i = 0; i < Cxns.Count; i++)
                                {
                                    if (item.ToString() == Cxns[i].id.ToString())
                                    {
                                        Cxns[i].numeX = numeX;
                                        Cxns[i].denomX = denomX;
                                        Cxns[i].numeY = numeY;
                                        Cxns[i].denomY = denomY;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                if (RadioButtonT2.IsChecked == true && ListBoxT5.Items.Count > 0)
                {
                    List<object> lsItems = new List<object>();
                    foreach (object item in ListBoxT5.Items)
                    {
                        string work = item.ToString();
                        int objIndex = int.Parse(work.Substring(1, 2));
                        int sptIndex = int.Parse(work.Substring(3, 3));
                        int ptIndex = int.Parse(work.Substring(6, 1));
                        // Same key parsing as in the move commands; only points inside the area
                        // are collected.
                        if (IsWithinArea(Objs[objIndex].spt[sptIndex].pt[ptIndex]))
                        {
                            lsItems.Add(item);
                        }
                    }
                    if (lsItems.Count > 0)
                    {
                        if (lsItems.Count == 1)
                        {
                            string work = lsItems[0].ToString();
                            int objIndex = int.Parse(work.Substring(1, 2));
                            int sptIndex = int.Parse(work.Substring(3, 3));
                            int ptIndex = int.Parse(work.Substring(6, 1));
                            // Path fractions are stored per point, indexed by ptIndex inside the
                            // segment.
                            numeX = Objs[objIndex].spt[sptIndex].numeX[ptIndex];
                            denomX = Objs[objIndex].spt[sptIndex].denomX[ptIndex];
                            numeY = Objs[objIndex].spt[sptIndex].numeY[ptIndex];
                            denomY = Objs[objIndex].spt[sptIndex].denomY[ptIndex];
                        }
                        RatioDialog window = new RatioDialog(wkAdjs.adjType, numeX, denomX, numeY, denomY);
                        window.Owner = Window.GetWindow(this);
                        if (window.ShowDialog() == true)
                        {
                            (numeX, denomX, numeY, denomY) = window.GetValues();
                            // Keys are parsed again to find each point, and the same four values
                            // are written into that point's slots of the segment's numeX, denomX,
                            // numeY and denomY arrays.
                            foreach (var item in lsItems)
                            {
                                string work = item.ToString();
                                int objIndex = int.Parse(work.Substring(1, 2));
                                int sptIndex = int.Parse(work.Substring(3, 3));
                                int ptIndex = int.Parse(work.Substring(6, 1));
                                Objs[objIndex].spt[sptIndex].numeX[ptIndex] = numeX;
                                Objs[objIndex].spt[sptIndex].denomX[ptIndex] = denomX;
                                Objs[objIndex].spt[sptIndex].numeY[ptIndex] = numeY;
                                Objs[objIndex].spt[sptIndex].denomY[ptIndex] = denomY;
                            }
                        }
                    }
                }
                // The area is cleared whether or not the dialog was shown or confirmed.
                if (Canvas1.Children.IndexOf(SelectArea) >= 0)
                {
                    Canvas1.Children.Remove(SelectArea);
                }
                this.SelectAreaSt.X = this.SelectAreaSt.Y = -1;
            }
            catch (Exception ex)
            {
                // Parse failures, for example a non-numeric ListBoxT1 selection, are reported here
                // and skip the area cleanup.
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
