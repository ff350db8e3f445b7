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
        /// Kept as a thin wrapper so the same move can be run without a routed event.
        /// </summary>
        private void ContextMenuItem1_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuItem1_ClickFunc();
        }
        /// <summary>
        /// Moves every unassigned item whose marker lies inside the selection box to the assigned
        /// list and turns its marker lime. An adjustment handle must be selected in ListBoxT1
        /// first.
        /// </summary>
        private void ContextMenuItem1_ClickFunc()
        {
            try
            {
                if (ListBoxT1.SelectedItem == null)
                {
                    return;
                }
                if (RadioButtonT1.IsChecked == true && ListBoxT2.Items.Count > 0)
                {
                    int idxl = ListBoxT2.SelectedIndex;
                    // The items are copied first because removing from ListBoxT2.Items while
                    // enumerating it would throw.
                    List<object> cxpm0l = new List<object>();
                    foreach (object vck in ListBoxT2.Items)
                    {
                        cxpm0l.Add(vck);
                    }
                    foreach (var vck in cxpm0l)
                    {
                        foreach (SpCxns spCxns in Cxns)
                        {
                            // Connection ids are treated as unique, so the search stops at the
                            // first match.
                            if (vck.ToString() == spCxns.id.ToString() && IsWithinArea(spCxns.pt))
                            {
                                ListBoxT3.Items.Add(vck);
                                ListBoxT3.SelectedItem = vck;
                                ListBoxT2.Items.Remove(vck);
                                DrawRect(spCxns.pt, Brushes.Lime);
                                break;
                            }
                        }
                    }
                    // Keeps the cursor at the same position in the shrunken list, or on its last
                    // item. When the list is emptied, Count - 1 is -1 and the selection is
                    // cleared.
                    if (ListBoxT2.Items.Count > idxl)
                    {
                        ListBoxT2.SelectedIndex = idxl;
                    }
                    else
                    {
                        ListBoxT2.SelectedIndex = ListBoxT2.Items.Count - 1;
                    }
                    ListBoxT2.ScrollIntoView(ListBoxT2.SelectedItem);
                    ListBoxT3.Items.SortDescriptions.Clear();
                    // An empty property name sorts by the items themselves. Their string form
                    // gives a lexical order, so "10" comes before "9".
                    ListBoxT3.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("", System.ComponentModel.ListSortDirection.Ascending));
                    ListBoxT3.ScrollIntoView(ListBoxT3.SelectedItem);
                }
                // This is checked separately from the connection branch, and each branch handles
                // only its own lists.
                if (RadioButtonT2.IsChecked == true && ListBoxT4.Items.Count > 0)
                {
                    int idxl = ListBoxT4.SelectedIndex;
                    List<object> cxpm0l = new List<object>();
                    foreach (object vck in ListBoxT4.Items)
                    {
                        cxpm0l.Add(vck);
                    }
                    foreach (var vck in cxpm0l)
                    {
                        string vckstr = vck.ToString();
                        // The item text is a fixed-width key. Character 0 is skipped, 1-2 give the
                        // shape index, 3-5 the segment index and 6 the point index. For example,
                        // "P010032" gives sid 1, ssid 3 and pid 2. A key shorter than 7
                        // characters, or one with non-digits in those places, throws and is
                        // reported below.
                        int sid = System.Int32.Parse(vckstr.Substring(1, 2));
                        int ssid = System.Int32.Parse(vckstr.Substring(3, 3));
                        int pid = System.Int32.Parse(vckstr.Substring(6, 1));
                        if (IsWithinArea(Objs[sid].spt[ssid].pt[pid]))
                        {
                            DrawRect(Objs[sid].spt[ssid].pt[pid], Brushes.Lime);
                            ListBoxT5.Items.Add(vck);
                            ListBoxT5.SelectedItem = vck;
                            ListBoxT4.Items.Remove(vck);
                        }
                    }
                    if (ListBoxT4.Items.Count > idxl)
                    {
                        ListBoxT4.SelectedIndex = idxl;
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
                // The selection box is used up by the command. It is taken off the canvas, and the
                // start point is set to -1 to mark that no box is being dragged.
                if (Canvas1.Children.IndexOf(SelectArea) >= 0)
                {
                    Canvas1.Children.Remove(SelectArea);
                }
                this.SelectAreaSt.X = this.SelectAreaSt.Y = -1;
            }
            catch (Exception ex1)
            {
                MessageBox.Show(ex1.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void ContextMenuItem2_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuItem2_ClickFunc();
        }
        /// <summary>
        /// Reverse of ContextMenuItem1: moves items inside the box from the assigned lists back to
        /// the unassigned ones and restores the unassigned marker colours.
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
                    int idxl = ListBoxT3.SelectedIndex;
                    List<object> cxpm0l = new List<object>();
                    foreach (object vck in ListBoxT3.Items)
                    {
                        cxpm0l.Add(vck);
                    }
                    foreach (var vck in cxpm0l)
                    {
                        foreach (SpCxns spCxns in Cxns)
                        {
                            if (vck.ToString() == spCxns.id.ToString() && IsWithinArea(spCxns.pt))
                            {
                                ListBoxT2.Items.Add(vck);
                                ListBoxT2.SelectedItem = vck;
                                ListBoxT3.Items.Remove(vck);
                                DrawRect(spCxns.pt, Brushes.Black);
                                break;
                            }
                        }
                    }
                    if (ListBoxT3.Items.Count > idxl)
                    {
                        ListBoxT3.SelectedIndex = idxl;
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
                    int idxl = ListBoxT5.SelectedIndex;
                    List<object> cxpm0l = new List<object>();
                    foreach (object vck in ListBoxT5.Items)
                    {
                        cxpm0l.Add(vck);
                    }
                    foreach (var vck in cxpm0l)
                    {
                        string vckstr = vck.ToString();
                        int sid = System.Int32.Parse(vckstr.Substring(1, 2));
                        int ssid = System.Int32.Parse(vckstr.Substring(3, 3));
                        int pid = System.Int32.Parse(vckstr.Substring(6, 1));
                        if (IsWithinArea(Objs[sid].spt[ssid].pt[pid]))
                        {
                            // Points 1 and 2 of a Bezier segment are control points and go back to
                            // their own light-blue marker rather than black.
                            if ((pid == 1 || pid == 2) && Objs[sid].spt[ssid].type == Type.TypeBezier)
                            {
                                DrawRect(Objs[sid].spt[ssid].pt[pid], Brushes.LightSkyBlue);
                            }
                            else
                            {
                                DrawRect(Objs[sid].spt[ssid].pt[pid], Brushes.Black);
                            }
                            ListBoxT4.Items.Add(vck);
                            ListBoxT4.SelectedItem = vck;
                            ListBoxT5.Items.Remove(vck);
                        }
                    }
                    if (ListBoxT5.Items.Count > idxl)
                    {
                        ListBoxT5.SelectedIndex = idxl;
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
            catch (Exception ex1)
            {
                MessageBox.Show(ex1.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void ContextMenuItem3_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuItem3_ClickFunc();
        }
        /// <summary>
        /// Sets the X and Y fractions that tie the assigned items inside the selection box to the
        /// selected adjustment handle. Only items that are already assigned and inside the box are
        /// changed.
        /// </summary>
        private void ContextMenuItem3_ClickFunc()
        {
            try
            {
                if (ListBoxT1.SelectedItem == null)
                {
                    return;
                }
                SpAdjs spa = new SpAdjs();
                // The ListBoxT1 entry text is the numeric id of the adjustment handle.
                int adjid = System.Int32.Parse(ListBoxT1.SelectedItem.ToString());
                spa = Adjs[this.GetAdjById(adjid)];
                // The dialog starts at 1/1 for both axes unless exactly one item is selected.
                int numeX = 1, denomX = 1, numeY = 1, denomY = 1;
                if (RadioButtonT1.IsChecked == true && ListBoxT3.Items.Count > 0)
                {
                    List<object> cxpm0l = new List<object>();
                    // Nothing is removed here, so the assigned list is enumerated directly.
                    foreach (object vck in ListBoxT3.Items)
                    {
                        foreach (SpCxns spCxns in Cxns)
                        {
                            if (vck.ToString() == spCxns.id.ToString() && IsWithinArea(spCxns.pt))
                            {
                                cxpm0l.Add(vck);
                                break;
                            }
                        }
                    }
                    if (cxpm0l.Count > 0)
                    {
                        // With a single item, its current fractions prefill the dialog. With
                        // several, the shared entry starts from 1/1 and overwrites all of them.
                        if (cxpm0l.Count == 1)
                        {
                            int spCxnsi = 0;
                            for (int i = 0; i < Cxns.Count; i++)
                            {
                                if (cxpm0l[0].ToString() == Cxns[i].id.ToString())
                                {
                                    spCxnsi = i;
                                    break;
                                }
                            }
                            numeX = Cxns[spCxnsi].numeX;
                            denomX = Cxns[spCxnsi].denomX;
                            numeY = Cxns[spCxnsi].numeY;
                            denomY = Cxns[spCxnsi].denomY;
                        }
                        RatioDialog wd = new RatioDialog(spa.adjType, numeX, denomX, numeY, denomY);
                        wd.Owner = Window.GetWindow(this);
                        // Values are written back only when the dialog is accepted. On cancel,
                        // nothing is changed.
                        if (wd.ShowDialog() == true)
                        {
                            (numeX, denomX, numeY, denomY) = wd.GetValues();
                            // Every collected item gets the same four values.
                            foreach (var vck in cxpm0l)
                            {
                                for (int i = 0; i < Cxns.Count; i++)
                                {
                                    if (vck.ToString() == Cxns[i].id.ToString())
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
                    List<object> cxpm0l = new List<object>();
                    foreach (object vck in ListBoxT5.Items)
                    {
                        string vckstr = vck.ToString();
                        int sid = System.Int32.Parse(vckstr.Substring(1, 2));
                        int ssid = System.Int32.Parse(vckstr.Substring(3, 3));
                        int pid = System.Int32.Parse(vckstr.Substring(6, 1));
                        if (IsWithinArea(Objs[sid].spt[ssid].pt[pid]))
                        {
                            cxpm0l.Add(vck);
                        }
                    }
                    if (cxpm0l.Count > 0)
                    {
                        if (cxpm0l.Count == 1)
                        {
                            string vckstr = cxpm0l[0].ToString();
                            int sid = System.Int32.Parse(vckstr.Substring(1, 2));
                            int ssid = System.Int32.Parse(vckstr.Substring(3, 3));
                            int pid = System.Int32.Parse(vckstr.Substring(6, 1));
                            // Path fractions are stored per point, indexed by pid inside the
                            // segment.
                            numeX = Objs[sid].spt[ssid].numeX[pid];
                            denomX = Objs[sid].spt[ssid].denomX[pid];
                            numeY = Objs[sid].spt[ssid].numeY[pid];
                            denomY = Objs[sid].spt[ssid].denomY[pid];
                        }
                        RatioDialog wd = new RatioDialog(spa.adjType, numeX, denomX, numeY, denomY);
                        wd.Owner = Window.GetWindow(this);
                        if (wd.ShowDialog() == true)
                        {
                            (numeX, denomX, numeY, denomY) = wd.GetValues();
                            foreach (var vck in cxpm0l)
                            {
                                string vckstr = vck.ToString();
                                int sid = System.Int32.Parse(vckstr.Substring(1, 2));
                                int ssid = System.Int32.Parse(vckstr.Substring(3, 3));
                                int pid = System.Int32.Parse(vckstr.Substring(6, 1));
                                Objs[sid].spt[ssid].numeX[pid] = numeX;
                                Objs[sid].spt[ssid].denomX[pid] = denomX;
                                Objs[sid].spt[ssid].numeY[pid] = numeY;
                                Objs[sid].spt[ssid].denomY[pid] = denomY;
                            }
                        }
                    }
                }
                // The box is cleared even when the dialog was cancelled or nothing was inside it.
                if (Canvas1.Children.IndexOf(SelectArea) >= 0)
                {
                    Canvas1.Children.Remove(SelectArea);
                }
                this.SelectAreaSt.X = this.SelectAreaSt.Y = -1;
            }
            catch (Exception ex1)
            {
                MessageBox.Show(ex1.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
