/*
 * Loads one custom shape geometry into the window's state, resets that state, and edits how adjust
 * handles drive points. SetCustGeom reads the geometry as XML that is already split into lines,
 * one tag per line. It keeps the text before the shape properties in Header and the text after the
 * custom geometry in Trailer. Guides, handles, connection sites and path commands become Gds2,
 * Adjs, Cxns and Objs. SetCustGeom only appends, so InitValue is what empties that state and the
 * editing controls between loads. The binding tab's button attaches connection sites and path
 * points to the handle chosen in ListBoxT1, or detaches them from it, and the size, tab and close
 * handlers redraw, refresh the tab shown, or delete temporary folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Linq;

namespace OfficeShapeTool
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Directory of the entry assembly, set in the constructor; Window_Closed deletes the temp
        /// and temp2 folders beneath it.
        /// </summary>
        private string ExeFolder = "";
        private string FileName = "";
        /// <summary>
        /// Every line read before the shape properties tag, joined with no separator, plus the
        /// srcRect line; it is emptied again when preset geometry is rejected.
        /// </summary>
        private string Header = "";
        /// <summary>
        /// Every line read after the closing custom geometry tag, joined with no separator; the
        /// closing tag itself is not included.
        /// </summary>
        private string Trailer = "";
        private List<SpGds> Gds = new List<SpGds>();
        /// <summary>
        /// Keyed by guide name. SetCustGeom finds handle positions and point bindings by a name
        /// prefix plus a numeric id, and reads val1, val2 and val3 from the entry it finds.
        /// </summary>
        private Dictionary<string, SpGds2> Gds2 = new Dictionary<string, SpGds2>();
        /// <summary>
        /// One SpObj per moveTo. Each object is created with id equal to MaxObjId right after it is
        /// added, so its index in the list equals its id.
        /// </summary>
        private List<SpObj> Objs = new List<SpObj>();
        /// <summary>
        /// Index of the newest path object, or -1 before the first moveTo; close and point lines
        /// append segments to Objs[MaxObjId], and Window_SizeChanged does nothing while it is -1.
        /// </summary>
        private int MaxObjId = -1;
        private List<SpCxns> Cxns = new List<SpCxns>();
        private List<SpAdjs> Adjs = new List<SpAdjs>();
        /// <summary>
        /// Largest handle id read so far, or -1 before any handle is read.
        /// </summary>
        private int MaxAdjId = -1;

        /// <summary>
        /// Applies the binding tab's four lists to the handle selected in ListBoxT1: ListBoxT2
        /// holds connection sites to detach, ListBoxT3 sites to attach, ListBoxT4 path point keys
        /// to detach and ListBoxT5 path point keys to attach.
        /// </summary>
        private void ButtonTchg_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no handle selected, nothing is changed.
                if (ListBoxT1.SelectedItem == null)
                {
                    return;
                }

                // The selected item's text is the handle id; GetAdjById turns it into an index
                // into Adjs.
                int selId = int.Parse(ListBoxT1.SelectedItem.ToString());
                SpAdjs wkAdjs = Adjs[GetAdjById(selId)];

                // Items are matched to connection sites by comparing id text, so every Cxns entry
                // with that id is changed.
                foreach (var item in ListBoxT2.Items)
                {
                    for (int ix = 0; ix < Cxns.Count; ix++)
                    {
                        if (item.ToString() == Cxns[ix].id.ToString())
                        {
                            // Detaching clears only the axes the selected handle type controls,
                            // and it clears them whatever handle they held; the ratio returns to
                            // 1/1. For example, detaching a TypeA handle from a site bound as
                            // TypeAR clears the X side, the Y side keeps its handle id, and
                            // adjType stays TypeAR.
                            switch (wkAdjs.adjType)
                            {
                                case AdjType.TypeX:
                                case AdjType.TypeA:
                                    Cxns[ix].ahIdX = -1;
                                    Cxns[ix].denomX = 1;
                                    Cxns[ix].numeX = 1;
                                    break;
                                case AdjType.TypeY:
                                case AdjType.TypeR:
                                    Cxns[ix].ahIdY = -1;
                                    Cxns[ix].denomY = 1;
                                    Cxns[ix].numeY = 1;
                                    break;
                                case AdjType.TypeXY:
                                case AdjType.TypeAR:
                                    Cxns[ix].ahIdX = -1;
                                    Cxns[ix].denomX = 1;
                                    Cxns[ix].numeX = 1;
                                    Cxns[ix].ahIdY = -1;
                                    Cxns[ix].denomY = 1;
                                    Cxns[ix].numeY = 1;
                                    break;
                            }

                            // When neither axis holds a handle any more, the site is marked as
                            // unbound.
                            if (Cxns[ix].ahIdX == -1 && Cxns[ix].ahIdY == -1)
                            {
                                Cxns[ix].adjType = AdjType.TypeOther;
                            }
                        }
                    }
                }

                // This loop runs after the detach loop, so an id that appears in both lists ends
                // up attached.
                foreach (var item in ListBoxT3.Items)
                {
                    for (int ix = 0; ix < Cxns.Count; ix++)
                    {
                        if (item.ToString() == Cxns[ix].id.ToString())
                        {
                            // Attaching writes the handle id into the axes the handle controls.
                            // Single-axis X and Y handles promote the site to TypeXY, and A and R
                            // handles promote it to TypeAR; a binding on the other axis is kept.
                            // The numerator and denominator are left unchanged, so a ratio set
                            // before still applies.
                            switch (wkAdjs.adjType)
                            {
                                case AdjType.TypeX:
                                    Cxns[ix].adjType = AdjType.TypeXY;
                                    Cxns[ix].ahIdX = wkAdjs.id;
                                    break;
                                case AdjType.TypeY:
                                    Cxns[ix].adjType = AdjType.TypeXY;
                                    Cxns[ix].ahIdY = wkAdjs.id;
                                    break;
                                case AdjType.TypeXY:
                                    Cxns[ix].adjType = AdjType.TypeXY;
                                    Cxns[ix].ahIdX = wkAdjs.id;
                                    Cxns[ix].ahIdY = wkAdjs.id;
                                    break;
                                case AdjType.TypeA:
                                    Cxns[ix].adjType = AdjType.TypeAR;
                                    Cxns[ix].ahIdX = wkAdjs.id;
                                    break;
                                case AdjType.TypeR:
                                    Cxns[ix].adjType = AdjType.TypeAR;
                                    Cxns[ix].ahIdY = wkAdjs.id;
                                    break;
                                case AdjType.TypeAR:
                                    Cxns[ix].adjType = AdjType.TypeAR;
                                    Cxns[ix].ahIdX = wkAdjs.id;
                                    Cxns[ix].ahIdY = wkAdjs.id;
                                    break;
                            }
                        }
                    }
                }

                // Each key names one point slot of one path segment.
                foreach (var item in ListBoxT4.Items)
                {
                    string s = item.ToString();

                    // Key layout: the first character is skipped, characters 1–2 are the index
                    // into Objs, 3–5 the index into that object's spt list, and 6 the point slot.
                    // For example, a key whose characters 1 to 6 are 020153 gives object 2,
                    // segment 15 and slot 3.
                    int objIndex = int.Parse(s.Substring(1, 2));
                    int sptIndex = int.Parse(s.Substring(3, 3));
                    int ptIndex = int.Parse(s.Substring(6, 1));

                    // Same axis rule as for connection sites, applied to the per-slot arrays of
                    // the segment.
                    switch (wkAdjs.adjType)
                    {
                        case AdjType.TypeX:
                        case AdjType.TypeA:
                            Objs[objIndex].spt[sptIndex].ahIdX[ptIndex] = -1;
                            Objs[objIndex].spt[sptIndex].denomX[ptIndex] = 1;
                            Objs[objIndex].spt[sptIndex].numeX[ptIndex] = 1;
                            break;
                        case AdjType.TypeY:
                        case AdjType.TypeR:
                            Objs[objIndex].spt[sptIndex].ahIdY[ptIndex] = -1;
                            Objs[objIndex].spt[sptIndex].denomY[ptIndex] = 1;
                            Objs[objIndex].spt[sptIndex].numeY[ptIndex] = 1;
                            break;
                        case AdjType.TypeXY:
                        case AdjType.TypeAR:
                            Objs[objIndex].spt[sptIndex].ahIdX[ptIndex] = -1;
                            Objs[objIndex].spt[sptIndex].denomX[ptIndex] = 1;
                            Objs[objIndex].spt[sptIndex].numeX[ptIndex] = 1;
                            Objs[objIndex].spt[sptIndex].ahIdY[ptIndex] = -1;
                            Objs[objIndex].spt[sptIndex].denomY[ptIndex] = 1;
                            Objs[objIndex].spt[sptIndex].numeY[ptIndex] = 1;
                            break;
                    }

                    // The slot becomes unbound only when both of its axes are cleared.
                    if (Objs[objIndex].spt[sptIndex].ahIdX[ptIndex] == -1 && Objs[objIndex].spt[sptIndex].ahIdY[ptIndex] == -1)
                    {
                        Objs[objIndex].spt[sptIndex].adjType[ptIndex] = AdjType.TypeOther;
                    }

                }

                // Same promotion rule as for connection sites, per point slot; the slot's
                // numerator and denominator are not touched.
                foreach (var item in ListBoxT5.Items)
                {
                    string s = item.ToString();

                    int objIndex = int.Parse(s.Substring(1, 2));
                    int sptIndex = int.Parse(s.Substring(3, 3));
                    int ptIndex = int.Parse(s.Substring(6, 1));

                    switch (wkAdjs.adjType)
                    {
                        case AdjType.TypeX:
                            Objs[objIndex].spt[sptIndex].adjType[ptIndex] = AdjType.TypeXY;
                            Objs[objIndex].spt[sptIndex].ahIdX[ptIndex] = wkAdjs.id;
                            break;
                        case AdjType.TypeY:
                            Objs[objIndex].spt[sptIndex].adjType[ptIndex] = AdjType.TypeXY;
                            Objs[objIndex].spt[sptIndex].ahIdY[ptIndex] = wkAdjs.id;
                            break;
                        case AdjType.TypeXY:
                            Objs[objIndex].spt[sptIndex].adjType[ptIndex] = AdjType.TypeXY;
                            Objs[objIndex].spt[sptIndex].ahIdX[ptIndex] = wkAdjs.id;
                            Objs[objIndex].spt[sptIndex].ahIdY[ptIndex] = wkAdjs.id;
                            break;
                        case AdjType.TypeA:
                            Objs[objIndex].spt[sptIndex].adjType[ptIndex] = AdjType.TypeAR;
                            Objs[objIndex].spt[sptIndex].ahIdX[ptIndex] = wkAdjs.id;
                            break;
                        case AdjType.TypeR:
                            Objs[objIndex].spt[sptIndex].adjType[ptIndex] = AdjType.TypeAR;
                            Objs[objIndex].spt[sptIndex].ahIdY[ptIndex] = wkAdjs.id;
                            break;
                        case AdjType.TypeAR:
                            Objs[objIndex].spt[sptIndex].adjType[ptIndex] = AdjType.TypeAR;
                            Objs[objIndex].spt[sptIndex].ahIdX[ptIndex] = wkAdjs.id;
                            Objs[objIndex].spt[sptIndex].ahIdY[ptIndex] = wkAdjs.id;
                            break;
                    }

                }

                // Refreshes the binding tab so it shows the edited state.
                ShowSelectedHandleT();
            }
            catch (Exception ex)
            {
                // A failure to parse a key or an index out of range ends up here. Changes made for
                // earlier items stay in place.
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Returns the parsed geometry, the counters, the drawing helpers and every tab's controls
        /// to their empty starting state.
        /// </summary>
        public void InitValue()
        {
            Header = "";
            Trailer = "";
            // Point is a value type, so the chained assignment leaves three separate zero points.
            OffPt = PathPt = ExtPt = new Point(0, 0);

            Gds = new List<SpGds>();

            Gds2.Clear();
            // Resetting MaxGdId alongside Gds2 keeps the counter matched to the now-empty guide
            // table.
            MaxGdId = -1;

            // Setting MaxObjId back to -1 together with the new list restores the "nothing loaded"
            // state that Window_SizeChanged tests.
            Objs = new List<SpObj>();
            MaxObjId = -1;

            Cxns = new List<SpCxns>();

            Ratio = 0;

            Adjs = new List<SpAdjs>();
            MaxAdjId = -1;

            MerginUnit = 360;
            RadioButtonY1.IsChecked = true;
            LeftMergin = 0;
            TopMergin = 0;
            RightMergin = 0;
            BottomMergin = 0;

            // New frame and selection rectangles replace the earlier ones with zero size; they are
            // not added to the canvas here.
            Waku = new Rectangle();
            Waku.Name = "WAKU";
            Waku.Width = 0;
            Waku.Height = 0;
            Waku.Fill = Brushes.White;

            SelectArea = new Rectangle();
            SelectArea.Name = "SELECT_AREA";
            SelectArea.Width = 0;
            SelectArea.Height = 0;
            SelectArea.Fill = Brushes.Transparent;
            SelectArea.Stroke = Brushes.MediumOrchid;
            // isAreaSelecting is false, and the stored start point is (-1,-1).
            SelectAreaSt.X = SelectAreaSt.Y = -1;
            isAreaSelecting = false;

            ContextMenu1 = null;

            // The three marker lines are recreated with a thickness of 3 and GreenYellow strokes;
            // each starts at -1 on the coordinates shown below.
            LineX = new Line();
            LineY = new Line();
            LineP = new Line();

            LineX.StrokeThickness = 3;
            LineY.StrokeThickness = 3;
            LineP.StrokeThickness = 3;

            LineX.Stroke = Brushes.GreenYellow;
            LineX.X1 = LineX.X2 = -1;
            LineX.Y1 = LineX.Y2 = 0;

            LineY.Stroke = Brushes.GreenYellow;
            LineY.X1 = LineY.X2 = 0;
            LineY.Y1 = LineY.Y2 = -1;

            LineP.Stroke = Brushes.GreenYellow;
            LineP.X1 = LineP.X2 = -1;
            LineP.Y1 = LineP.Y2 = -1;

            BackgroundImage = null;
            MenuItem4.IsEnabled = true;

            // Removes every element drawn for the previous shape.
            Canvas1.Children.Clear();

            RadioButtonY1.IsChecked = true;

            ListBoxP1.SelectedIndex = -1;
            ListBoxP1.Items.Clear();
            SliderP1.Value = 0;
            SliderP2.Value = 0;
            SliderP3.Value = 0;

            ListBoxA1.SelectedIndex = -1;
            ListBoxA1.Items.Clear();
            CheckBoxA1.IsChecked = false;
            CheckBoxA2.IsChecked = false;
            CheckBoxA3.IsChecked = false;
            SliderA1.Value = 0;
            SliderA2.Value = 0;
            SliderA3.Value = 0;
            SliderA4.Value = 0;
            SliderA5.Value = 0;
            SliderA6.Value = 0;
            // Runs the unchecked-state logic directly, matching the box just set to false; the
            // same applies to CheckBoxB3_Change below.
            CheckBoxA3_Change(false);

            ListBoxB1.SelectedIndex = -1;
            ListBoxB1.Items.Clear();
            CheckBoxB1.IsChecked = false;
            CheckBoxB2.IsChecked = false;
            CheckBoxB3.IsChecked = false;
            SliderB1.Value = 0;
            SliderB4.Value = 0;
            SliderB5.Value = 0;
            SliderB6.Value = 0;
            CheckBoxB3_Change(false);

            // Selection is cleared on every binding list before their items are removed.
            ListBoxT1.SelectedIndex = -1;
            ListBoxT2.SelectedIndex = -1;
            ListBoxT3.SelectedIndex = -1;
            ListBoxT4.SelectedIndex = -1;
            ListBoxT5.SelectedIndex = -1;
            ListBoxT1.Items.Clear();
            ListBoxT2.Items.Clear();
            ListBoxT3.Items.Clear();
            ListBoxT4.Items.Clear();
            ListBoxT5.Items.Clear();
            RadioButtonT1.IsChecked = true;

            // Returns to the first tab. SelectionChanged fires only if the index actually changes,
            // and its case 0 then redraws.
            TabControl1.SelectedIndex = 0;

        }

        public MainWindow()
        {
            InitializeComponent();

            // The temporary folders that Window_Closed deletes live under this directory.
            ExeFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

            isMenuSelecting = false;

        }

        /// <summary>
        /// Redraws the shape to fit the new window size.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // No path object has been read yet, so there is nothing to draw.
            if(MaxObjId < 0)
            {
                return;
            }
            try
            {
                ReDraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Refreshes the tab that has just been shown, and selects a first item when its list has
        /// items but none is selected.
        /// </summary>
        private void TabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectionChanged is a routed event that also bubbles up from the list boxes
                // inside the tabs. Only a change made by the TabControl itself gets past this
                // check.
                if (!(e.OriginalSource is TabControl))
                {
                    return;
                }

                // Tab 2 shows XY handles and tab 3 shows polar handles, as SetCustGeom's use of
                // CheckBoxA3 for ahXY and CheckBoxB3 for ahPolar shows; tab 4 is the binding tab.
                int i1 = TabControl1.SelectedIndex;

                switch (i1)
                {
                    case 0:
                        ReDraw();
                        break;

                    case 1:
                        if (ListBoxP1.Items.Count > 0 && ListBoxP1.SelectedIndex < 0)
                        {
                            ListBoxP1.SelectedIndex = 0;
                        }
                        ShowSelectedPoint();
                        break;

                    case 2:
                        if (ListBoxA1.Items.Count > 0 && ListBoxA1.SelectedIndex < 0)
                        {
                            ListBoxA1.SelectedIndex = 0;
                        }
                        ShowSelectedHandleA();
                        break;

                    case 3:
                        if (ListBoxB1.Items.Count > 0 && ListBoxB1.SelectedIndex < 0)
                        {
                            ListBoxB1.SelectedIndex = 0;
                        }
                        ShowSelectedHandleB();
                        break;

                    case 4:
                        // On the binding tab the first radio button works with the connection site
                        // lists and the second with the path point lists. Only the detach list of
                        // the active mode is given a default selection.
                        ListBoxT1.ScrollIntoView(ListBoxT1.SelectedItem);
                        if (RadioButtonT1.IsChecked == true && ListBoxT2.Items.Count > 0 && ListBoxT2.SelectedIndex < 0)
                        {
                            ListBoxT2.SelectedIndex = 0;
                        }
                        if (RadioButtonT2.IsChecked == true && ListBoxT4.Items.Count > 0 && ListBoxT4.SelectedIndex < 0)
                        {
                            ListBoxT4.SelectedIndex = 0;
                        }
                        ShowSelectedHandleT();
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Deletes the temp and temp2 folders and everything in them when the window closes.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            //展開フォルダの削除

            string strTemFolder = System.IO.Path.Combine(ExeFolder, "temp");

            // Checking first means a folder that was never created is skipped instead of
            // Directory.Delete throwing.
            if (Directory.Exists(strTemFolder))
            {
                Directory.Delete(strTemFolder, true);
            }

            string strTemFolder2 = System.IO.Path.Combine(ExeFolder, "temp2");

            if (Directory.Exists(strTemFolder2))
            {
                Directory.Delete(strTemFolder2, true);
            }
        }

        /// <summary>
        /// Parses one shape's XML, given one trimmed tag per array element; tags are compared as
        /// whole strings or by prefix. The method returns the srcRect crop as left, top, right and
        /// bottom percentages, which are 0 when there is no srcRect. Any exception is rethrown to
        /// the caller.
        /// </summary>
        public (double, double, double, double) SetCustGeom(string[] xmlTxt)
        {
            try
            {
                // section is the parse state and only ever moves forward. 0 is text before spPr
                // (collected into Header), 1 is the transform and guide list, 2 is the handle
                // list, 3 is the connection list, 4 is the path list, and 5 or later is text after
                // custGeom (collected into Trailer). Lines in states 1 to 4 are parsed into
                // objects and are not kept as text.
                int section = 0;
                // bezierCount counts down the points of a cubic Bezier. It is -1 when no Bezier is
                // being read.
                int bezierCount = 0;
                // The path command whose pt lines are awaited. While it is TypeOther, pt lines are
                // ignored.
                Type type = Type.TypeOther;
                // Angle from the latest cxn line; the pos line that follows takes it.
                long cxnAngL = 0;
                // End of the previous segment, and so the start of the next line or Bezier.
                Point ptCur = new Point(0, 0);
                // Segment under construction; a Bezier fills it over three pt lines before it is
                // stored.
                SpPoints spt = new SpPoints();
                double clL = 0, clT = 0, clR = 0, clB = 0;

                // Read once before any line is parsed. The bounds checks on handles below compare
                // against these values.
                int maxW = GetGds2("w");
                int maxH = GetGds2("h");

                foreach (string str in xmlTxt)
                {
                    // Blank elements do not move the state, and they add nothing to Header or
                    // Trailer.
                    if (str.Length == 0)
                    {
                        continue;
                    }

                    switch (section)
                    {
                        case 0:
                            // The tag that switches state is not itself added to Header; the
                            // closing custom geometry tag is likewise left out of Trailer.
                            if (str == "<p:spPr>")
                            {
                                section = 1;
                            }
                            else
                            {
                                if (str.StartsWith("<a:srcRect "))
                                {
                                    string[] r1 = str.Split(' ');

                                    for (int i = 0; i < r1.Length; i++)
                                    {
                                        string s1 = r1[i];
                                        string[] r2 = s1.Split('\"');

                                        // Tokens are dispatched by their first letter, and the
                                        // tag-name token, which starts with '<', matches no case.
                                        // OOXML srcRect values are thousandths of a percent, so
                                        // l="12500" gives 12.5.
                                        switch (s1[0])
                                        {
                                            case 'l':
                                                clL = double.Parse(r2[1]) / 1000;
                                                break;

                                            case 't':
                                                clT = double.Parse(r2[1]) / 1000;
                                                break;

                                            case 'r':
                                                clR = double.Parse(r2[1]) / 1000;
                                                break;

                                            case 'b':
                                                clB = double.Parse(r2[1]) / 1000;
                                                break;
                                        }
                                    }
                                }

                                // The srcRect line is kept in Header after its values have been
                                // read.
                                Header += str;
                            }
                            break;
                        case 1:
                            // An empty or closing guide list ends this section.
                            if (str == "<a:gdLst/>" || str == "</a:gdLst>")
                            {
                                section = 2;
                            }
                            else if (str.StartsWith("<a:prstGeom "))
                            {
                                // Preset geometry is rejected: Header and Trailer are emptied and
                                // the exception reaches the caller through the rethrow at the end
                                // of the method.
                                Header = "";
                                Trailer = "";
                                throw new Exception("標準図形は対象外です");
                            }
                            else
                            {
                                if (str.StartsWith("<a:off "))
                                {
                                    OffPt = GetPoint(str);
                                }

                                if (str.StartsWith("<a:ext "))
                                {
                                    ExtPt = GetPoint(str);
                                }

                                // Runs on every line of this section, so the extent is never below
                                // 1 on either axis; a cx of 0 becomes 1, and the (0,0) extent
                                // before the ext line becomes (1,1).
                                ExtPt.X = Math.Max(1, ExtPt.X);
                                ExtPt.Y = Math.Max(1, ExtPt.Y);

                                // Guides are added as they are read, so the handle, connection and
                                // path sections can look them up by name.
                                if (str.StartsWith("<a:gd "))
                                {
                                    AddGd2(str);
                                }
                            }
                            break;
                        case 2:
                            if (str == "<a:ahLst/>" || str == "</a:ahLst>")
                            {
                                section = 3;
                            }
                            else if (str.StartsWith("<a:ahXY ") || str.StartsWith("<a:ahPolar "))
                            {
                                SpAdjs ss = new SpAdjs();
                                // After splitting on quotes, the odd indexes hold the attribute
                                // values in order. With both guide references, [1] is the first
                                // guide, [3] and [5] its min and max, [7] the second guide, and
                                // [9] and [11] its min and max, for 13 pieces in all.
                                string[] r1 = str.Split('\"');
                                bool xy = true;
                                if (str.StartsWith("<a:ahPolar "))
                                {
                                    xy = false;
                                }

                                // The handle id comes from the first guide reference.
                                ss.id = getIdMode(r1[1]).id;

                                // More than 7 pieces means both guide references are present, so
                                // the handle moves on two axes. A one-axis handle splits into 7
                                // pieces, [0] to [6].
                                if (r1.Length > 7)
                                {
                                    // When the X or angle reference comes first, its limits are at
                                    // [3] and [5]; otherwise the Y or radius limits are there and
                                    // the X or angle limits are at [9] and [11].
                                    if (str.StartsWith("<a:ahXY gdRefX") || str.StartsWith("<a:ahPolar gdRefAng"))
                                    {
                                        ss.minY = int.Parse(r1[9]);
                                        ss.maxY = int.Parse(r1[11]);
                                        if (xy)
                                        {
                                            ss.adjType = AdjType.TypeXY;
                                            ss.minX = int.Parse(r1[3]);
                                            ss.maxX = int.Parse(r1[5]);
                                        }
                                        else
                                        {
                                            ss.adjType = AdjType.TypeAR;
                                            // OOXML angles are in 60000ths of a degree. Integer
                                            // division gives whole degrees and drops any fraction,
                                            // so 5400000 gives 90.
                                            ss.minX = int.Parse(r1[3]) / 60000;
                                            ss.maxX = int.Parse(r1[5]) / 60000;
                                        }
                                    }
                                    else
                                    {
                                        ss.minY = int.Parse(r1[3]);
                                        ss.maxY = int.Parse(r1[5]);
                                        if (xy)
                                        {
                                            ss.adjType = AdjType.TypeXY;
                                            ss.minX = int.Parse(r1[9]);
                                            ss.maxX = int.Parse(r1[11]);
                                        }
                                        else
                                        {
                                            ss.adjType = AdjType.TypeAR;
                                            ss.minX = int.Parse(r1[9]) / 60000;
                                            ss.maxX = int.Parse(r1[11]) / 60000;
                                        }
                                    }
                                }
                                else
                                {
                                    if (str.StartsWith("<a:ahXY gdRefX") || str.StartsWith("<a:ahPolar gdRefAng"))
                                    {
                                        if (xy)
                                        {
                                            ss.adjType = AdjType.TypeX;
                                            ss.minX = int.Parse(r1[3]);
                                            ss.maxX = int.Parse(r1[5]);
                                        }
                                        else
                                        {
                                            ss.adjType = AdjType.TypeA;
                                            ss.minX = int.Parse(r1[3]) / 60000;
                                            ss.maxX = int.Parse(r1[5]) / 60000;
                                        }
                                    }
                                    else
                                    {
                                        if (xy)
                                        {
                                            ss.adjType = AdjType.TypeY;
                                        }
                                        else
                                        {
                                            ss.adjType = AdjType.TypeR;
                                        }
                                        ss.minY = int.Parse(r1[3]);
                                        ss.maxY = int.Parse(r1[5]);
                                    }
                                }

                                // Starting positions come from guides named with the handle id.
                                // The polar angle is divided by 60000.0, so it keeps its fraction.
                                if (xy)
                                {
                                    ss.initX = GetGds2("adjsiteX" + ss.id.ToString());
                                    ss.initY = GetGds2("adjsiteY" + ss.id.ToString());
                                }
                                else
                                {
                                    ss.initX = GetGds2("adjvalueA" + ss.id.ToString()) / 60000.0;
                                    ss.initY = GetGds2("adjvalueR" + ss.id.ToString());
                                }

                                // Widens the range so it contains the starting value; for example,
                                // min 0, max 100 and a start of 120 give a max of 120.
                                ss.minX = Math.Min(ss.initX, ss.minX);
                                ss.maxX = Math.Max(ss.initX, ss.maxX);
                                ss.minY = Math.Min(ss.initY, ss.minY);
                                ss.maxY = Math.Max(ss.initY, ss.maxY);

                                // A handle that can reach beyond the shape size, or below zero,
                                // turns on the matching checkbox for XY or polar handles. These
                                // checks only ever set the box, so one such handle keeps it
                                // checked for the rest of the load.
                                if (ss.maxX > maxW || ss.maxY > maxH || ss.initX > maxW || ss.initY > maxH)
                                {
                                    if (xy)
                                    {
                                        CheckBoxA3.IsChecked = true;
                                    }
                                    else
                                    {
                                        CheckBoxB3.IsChecked = true;
                                    }
                                }

                                if (ss.minX < 0 || ss.minY < 0 || ss.initX < 0 || ss.initY < 0)
                                {
                                    if (xy)
                                    {
                                        CheckBoxA3.IsChecked = true;
                                    }
                                    else
                                    {
                                        CheckBoxB3.IsChecked = true;
                                    }
                                }

                                // MaxAdjId ends up as the largest id read, so a deleted id is
                                // never reused.
                                Adjs.Add(ss);
                                MaxAdjId = Math.Max(MaxAdjId, ss.id);

                            }
                            break;

                        case 3:
                            // The path list's opening tag also ends this section, and it is
                            // consumed without being stored.
                            if (str == "<a:cxnLst/>" || str == "</a:cxnLst>" || str == "<a:pathLst>")
                            {
                                section = 4;
                            }
                            else
                            {
                                if (str.StartsWith("<a:cxn "))
                                {
                                    // The first quoted value on the cxn line is the angle.
                                    cxnAngL = long.Parse(str.Split('\"')[1]);
                                }

                                if(str.StartsWith("<a:pos "))
                                {
                                    // [1] and [3] are the x and y guide names. The site's id comes
                                    // from the x name, and its position from looking up both
                                    // names.
                                    string[] r1 = str.Split('\"');
                                    SpCxns sc = new SpCxns
                                    {
                                        id = getIdMode(r1[1]).id,
                                        ang = cxnAngL,
                                    };
                                    sc.pt.X = GetGds2(r1[1]);
                                    sc.pt.Y = GetGds2(r1[3]);
                                    // A site starts unbound, with a 1/1 ratio on both axes.
                                    sc.adjType = AdjType.TypeOther;
                                    sc.ahIdX = sc.ahIdY = -1;
                                    sc.numeX = sc.numeY = 1;
                                    sc.denomX = sc.denomY = 1;

                                    // For each axis the polar guide name is checked before the XY
                                    // one. val1 gives the handle id, val2 the numerator and val3
                                    // the denominator. adjType is left by the last match, so an X
                                    // found under adjcalc2A and a Y found under adjcalc1Y give
                                    // TypeXY.
                                    if (Gds2.ContainsKey("adjcalc2A" + sc.id.ToString()))
                                    {
                                        sc.adjType = AdjType.TypeAR;
                                        sc.ahIdX = getIdMode(Gds2["adjcalc2A" + sc.id.ToString()].val1).id;
                                        sc.numeX = int.Parse(Gds2["adjcalc2A" + sc.id.ToString()].val2);
                                        sc.denomX = int.Parse(Gds2["adjcalc2A" + sc.id.ToString()].val3);
                                    }
                                    else if(Gds2.ContainsKey("adjcalc1X" + sc.id.ToString()))
                                    {
                                        sc.adjType = AdjType.TypeXY;
                                        sc.ahIdX = getIdMode(Gds2["adjcalc1X" + sc.id.ToString()].val1).id;
                                        sc.numeX = int.Parse(Gds2["adjcalc1X" + sc.id.ToString()].val2);
                                        sc.denomX = int.Parse(Gds2["adjcalc1X" + sc.id.ToString()].val3);
                                    }

                                    if (Gds2.ContainsKey("adjcalc2R" + sc.id.ToString()))
                                    {
                                        sc.adjType = AdjType.TypeAR;
                                        sc.ahIdY = getIdMode(Gds2["adjcalc2R" + sc.id.ToString()].val1).id;
                                        sc.numeY = int.Parse(Gds2["adjcalc2R" + sc.id.ToString()].val2);
                                        sc.denomY = int.Parse(Gds2["adjcalc2R" + sc.id.ToString()].val3);
                                    }
                                    else if (Gds2.ContainsKey("adjcalc1Y" + sc.id.ToString()))
                                    {
                                        sc.adjType = AdjType.TypeXY;
                                        sc.ahIdY = getIdMode(Gds2["adjcalc1Y" + sc.id.ToString()].val1).id;
                                        sc.numeY = int.Parse(Gds2["adjcalc1Y" + sc.id.ToString()].val2);
                                        sc.denomY = int.Parse(Gds2["adjcalc1Y" + sc.id.ToString()].val3);
                                    }

                                    Cxns.Add(sc);
                                    // MaxGdId goes up by one for each connection site read.
                                    MaxGdId++;
                                }
                            }
                            break;

                        case 4:
                            if (str == "</a:custGeom>")
                            {
                                section = 5;
                            }
                            else
                            {
                                if (str.StartsWith("<a:path "))
                                {
                                    // PathPt takes the w and h guides when a path begins.
                                    PathPt.X = GetGds2("w");
                                    PathPt.Y = GetGds2("h");
                                }

                                // Closing adds a segment from the current point back to the first
                                // point of the current object, which is its moveTo point. The
                                // current point then goes back to the origin.
                                if (str.StartsWith("<a:close/>"))
                                {
                                    spt = NewSpPoint();
                                    spt.parentId = MaxObjId;
                                    spt.type = Type.TypeClose;
                                    spt.pt[0] = ptCur;
                                    spt.pt[1] = Objs[MaxObjId].spt[0].pt[0];
                                    ptCur = new Point(0, 0);
                                    Objs[MaxObjId].spt.Add(spt);
                                    type = Type.TypeOther;
                                }

                                // Starts a new object; its point arrives on the next pt line.
                                if (str.StartsWith("<a:moveTo>"))
                                {
                                    spt = NewSpPoint();

                                    Objs.Add(new SpObj());
                                    MaxObjId++;
                                    Objs[MaxObjId].id = MaxObjId;

                                    type = Type.TypeMove;
                                }

                                if (str.StartsWith("<a:lnTo>"))
                                {
                                    type = Type.TypeLine;
                                }

                                if (str.StartsWith("<a:cubicBezTo>"))
                                {
                                    type = Type.TypeBezier;
                                    // bezierCount is decremented at the end of every line, including
                                    // this one. The three control points therefore arrive with
                                    // bezierCount equal to 2, 1 and 0.
                                    bezierCount = 3;
                                }

                                // A pt line is used according to the pending command. Once a move
                                // or line point is stored, type returns to TypeOther, so further
                                // pt lines are ignored until the next command.
                                if (str.StartsWith("<a:pt "))
                                {
                                    switch (type)
                                    {
                                        case Type.TypeMove:
                                            spt.parentId = MaxObjId;
                                            spt.type = Type.TypeMove;
                                            spt.pt[0] = GetPoint(str);

                                            // The last argument is the point slot that receives
                                            // the handle binding for this pt line.
                                            spt = SetAhToSp(spt, str, 0);
                                            ptCur = spt.pt[0];
                                            Objs[MaxObjId].spt.Add(spt);

                                            spt = NewSpPoint();
                                            type = Type.TypeOther;

                                            break;

                                        case Type.TypeLine:
                                            spt.parentId = MaxObjId;
                                            spt.type = Type.TypeLine;
                                            // A line segment keeps its start in pt[0] and its end
                                            // in pt[1].
                                            spt.pt[0] = ptCur;
                                            spt.pt[1] = GetPoint(str);

                                            spt = SetAhToSp(spt, str, 1);
                                            ptCur = spt.pt[1];
                                            Objs[MaxObjId].spt.Add(spt);
                                            spt = NewSpPoint();
                                            type = Type.TypeOther;
                                            break;

                                        case Type.TypeBezier:
                                            // pt[0] is the current point and pt[1] to pt[3] come
                                            // from three pt lines; the segment is stored only when
                                            // the third arrives.
                                            if (bezierCount == 2)
                                            {
                                                spt.parentId = MaxObjId;
                                                spt.type = Type.TypeBezier;

                                                spt.pt[0] = ptCur;
                                                spt.pt[1] = GetPoint(str);

                                                spt = SetAhToSp(spt, str, 1);

                                            }
                                            if (bezierCount == 1)
                                            {
                                                spt.pt[2] = GetPoint(str);

                                                spt = SetAhToSp(spt, str, 2);

                                            }
                                            if (bezierCount == 0)
                                            {
                                                spt.pt[3] = GetPoint(str);

                                                spt = SetAhToSp(spt, str, 3);
                                                ptCur = spt.pt[3];
                                                Objs[MaxObjId].spt.Add(spt);
                                                spt = NewSpPoint();
                                                type = Type.TypeOther;
                                            }

                                            break;
                                    }
                                }

                                // The counter stops at -1. Its starting 0 reaches -1 on the first
                                // path-section line that is not the closing tag, so it stays below
                                // the Bezier values until a cubicBezTo sets it to 3.
                                if (bezierCount >= 0)
                                {
                                    bezierCount--;
                                }
                            }
                            break;
                        default:
                            // Sections past 4 only collect text.
                            Trailer += str;
                            break;
                    }
                }

                return (clL, clT, clR, clB);
            }
            catch
            {
                throw;
            }
        }
    }
}
