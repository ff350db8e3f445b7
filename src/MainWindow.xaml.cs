/*
 * Loads the first slide of a .pptx file and draws its shape paths on a WPF canvas, with coloured
 * markers and crosshair guides for the editing tab that is open. The menu handler unzips the file,
 * hands the slide XML to SetObject, fills the list boxes from Cxns and Adjs, then calls ReDraw.
 * ReDraw sets Ratio from the grid size and the padded shape extent before calling the draw
 * helpers. Every helper maps shape coordinates to the canvas through GetCanvasX and GetCanvasY, so
 * Ratio and the margins must be current before any drawing.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OfficeShapeTool
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        // 座標計算系
        private Point OffPt;                // 図形全体の最小座標
        private Point ExtPt;                // 図形全体の大きさ
        /// <summary>
        /// Width and height of the shape area. Together with the four margins it gives the padded
        /// extent that ReDraw fits into Grid1.
        /// </summary>
        private Point PathPt;               // 加工済みの図形全体の大きさ
        private int MaxGdId;                // 図形数の最大値

        // 描画系
        private double Ratio;               // Canvasと図形の座標の比
        /// <summary>
        /// Reference frame. ReDraw sizes it to the scaled padded extent, and the guide lines and
        /// the polar centre are placed from its width and height.
        /// </summary>
        private System.Windows.Shapes.Rectangle Waku;             // 基準枠左上(0,0)
        private System.Windows.Shapes.Rectangle SelectArea;       // 領域選択枠
        private Point SelectAreaSt;         // 領域選択枠の最初のポイント
        private Point BPos;                 // 領域選択枠の最終ポイント
        private bool isAreaSelecting;       // 領域選択中のフラグ
        /// <summary>
        /// Set to true while a file is being loaded, and cleared 100 ms after loading finishes or
        /// fails.
        /// </summary>
        private bool isMenuSelecting;       // メニュー選択中のフラグ
        private double MerginUnit;           // 画面周りのマージン単位
        /// <summary>
        /// The margins are added to shape coordinates before scaling, so the shape origin sits
        /// LeftMergin and TopMergin units inside the frame.
        /// </summary>
        private double LeftMergin;          // 左マージン
        private double TopMergin;           // 上マージン
        private double RightMergin;         // 右マージン
        private double BottomMergin;        // 下マージン

        /// <summary>
        /// Vertical guide: X1 and X2 are set together for each mode, and Y2 is stretched to the
        /// frame height by ReDraw.
        /// </summary>
        private System.Windows.Shapes.Line LineX;
        /// <summary>
        /// Horizontal guide: Y1 and Y2 are set together, and X2 is stretched to the frame width by
        /// ReDraw.
        /// </summary>
        private System.Windows.Shapes.Line LineY;
        /// <summary>
        /// Polar guide, drawn from the frame centre to the adjust point chosen by the polar
        /// sliders.
        /// </summary>
        private System.Windows.Shapes.Line LineP;
        private ContextMenu ContextMenu1;
        /// <summary>
        /// When this is set, ReDraw stretches the image to the frame, places it beneath everything
        /// else and disables group boxes 3 to 7.
        /// </summary>
        private Image BackgroundImage;


        /// <summary>
        /// Draws one cubic Bezier segment from spt.pt, which must hold at least four points or the
        /// indexer throws.
        /// </summary>
        public void DrawBezier(SpPoints spt, System.Windows.Media.SolidColorBrush brush)
        {
            try
            {
                System.Windows.Shapes.Path path = new System.Windows.Shapes.Path()
                {
                    Stroke = brush,
                    Data = new PathGeometry
                    {
                        Figures = {
                        new PathFigure {
                            // pt[0] is the start point, pt[1] and pt[2] are the control points and
                            // pt[3] is the end point. The final true argument makes the segment
                            // stroked.
                            StartPoint = new System.Windows.Point(GetCanvasX(spt.pt[0].X), GetCanvasY(spt.pt[0].Y)),
                            Segments ={
                                new BezierSegment(
                                new System.Windows.Point(GetCanvasX(spt.pt[1].X),
                                                          GetCanvasY(spt.pt[1].Y)),
                                new System.Windows.Point(GetCanvasX(spt.pt[2].X),
                                                          GetCanvasY(spt.pt[2].Y)),
                                new System.Windows.Point(GetCanvasX(spt.pt[3].X),
                                                          GetCanvasY(spt.pt[3].Y)),
                                true)
                            }
                        }
                    }
                    }
                };

                // Children are rendered in order, so each path added here is painted over the
                // elements added before it.
                Canvas1.Children.Add(path);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Draws a small filled square marker at a shape-coordinate point.
        /// </summary>
        public void DrawRect(Point pt, System.Windows.Media.SolidColorBrush brush)
        {
            // The -2 offset roughly centres the 5-unit square on the point. With Ratio 2 and
            // margins 0, the point (10,20) maps to (20,40), and the square covers 18 to 23 by 38
            // to 43 on the canvas.
            double SqX = GetCanvasX(pt.X) - 2;
            double SqY = GetCanvasY(pt.Y) - 2;

            try
            {
                System.Windows.Shapes.Path path = new System.Windows.Shapes.Path()
                {
                    Stroke = brush,
                    Fill = brush,
                    Data = new PathGeometry
                    {
                        Figures = {
                        new PathFigure {
                            // The start point plus the three polyline points make the four
                            // corners. IsClosed adds the fourth edge and IsFilled paints the
                            // inside.
                            StartPoint = new System.Windows.Point(SqX, SqY),
                            IsClosed = true,
                            IsFilled = true,
                            Segments ={
                                new PolyLineSegment(){
                                     Points = {
                                        new System.Windows.Point(SqX + 5, SqY),
                                        new System.Windows.Point(SqX + 5, SqY + 5),
                                        new System.Windows.Point(SqX, SqY + 5),
                                        }}}}}}
                };

                Canvas1.Children.Add(path);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Draws a straight segment using only pt[0] and pt[1] of the segment record.
        /// </summary>
        public void DrawLine(SpPoints spt, System.Windows.Media.SolidColorBrush brush)
        {
            try
            {
                System.Windows.Shapes.Path line = new System.Windows.Shapes.Path()
                {
                    Stroke = brush,
                    Data = new PathGeometry
                    {
                        Figures = {
                        new PathFigure {
                            StartPoint = new System.Windows.Point(GetCanvasX(spt.pt[0].X), GetCanvasY(spt.pt[0].Y)),
                            Segments ={
                                new LineSegment(){
                                   Point = new System.Windows.Point(GetCanvasX(spt.pt[1].X),
                                                                    GetCanvasY(spt.pt[1].Y))
                                }
                            }
                        }
                    }
                    }
                };

                Canvas1.Children.Add(line);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Variant that takes two shape-coordinate points directly. It is used for the Bezier
        /// handle lines between an end point and its control point.
        /// </summary>
        public void DrawLine(Point pt1, Point pt2, System.Windows.Media.SolidColorBrush brush)
        {
            try
            {
                System.Windows.Shapes.Path line = new System.Windows.Shapes.Path()
                {
                    Stroke = brush,
                    Data = new PathGeometry
                    {
                        Figures = {
                        new PathFigure {
                            StartPoint = new System.Windows.Point(GetCanvasX(pt1.X), GetCanvasY(pt1.Y)),
                            Segments ={
                                new LineSegment(){
                                   Point = new System.Windows.Point(GetCanvasX(pt2.X),
                                                                    GetCanvasY(pt2.Y))
                                }
                            }
                        }}}
                };

                Canvas1.Children.Add(line);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Draws every segment of one object. objId must be a valid index into Objs.
        /// </summary>
        public void DrawObj(int objId, System.Windows.Media.SolidColorBrush brush)
        {
            try
            {
                foreach (var spt in Objs[objId].spt)
                {
                    switch (spt.type)
                    {
                        case Type.TypeLine:
                            DrawLine(spt, brush);
                            break;
                        // A closing segment is drawn the same way as a line, from pt[0] to pt[1].
                        case Type.TypeClose:
                            DrawLine(spt, brush);
                            break;
                        case Type.TypeBezier:
                            DrawBezier(spt, brush);
                            break;
                        // Segment types other than line, close and Bezier draw nothing.
                        default:
                            break;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Rebuilds the whole canvas: it sizes everything from the current grid size, adds the
        /// background, frame and black shapes, then adds the overlay for the selected tab.
        /// </summary>
        public void ReDraw()
        {
            int i, j;
            try
            {
                // With no objects loaded, the method returns before clearing the canvas, so the
                // canvas keeps what it was showing.
                if (MaxObjId < 0)
                {
                    return;
                }
                // 一旦クリアして再描画へ
                Canvas1.Children.Clear();

                // 比を求める
                if ((Grid1.ActualWidth / (PathPt.X + LeftMergin + RightMergin)) < (Grid1.ActualHeight / (PathPt.Y + TopMergin + BottomMergin)))
                {
                    // Ratio is the smaller of the two axis scales, so the padded extent fits on
                    // both axes. For example, a grid of 800x600 with a padded extent of 400x200
                    // gives 2 and 3, and Ratio becomes 2.
                    Ratio = (Grid1.ActualWidth / (PathPt.X + LeftMergin + RightMergin));
                }
                else
                {
                    Ratio = (Grid1.ActualHeight / (PathPt.Y + TopMergin + BottomMergin));
                }

                // The clip reaches 15 units beyond the frame on every side, so markers and lines
                // that sit on the frame edge are not cut off.
                Canvas1.Clip = new RectangleGeometry(new Rect(-15, -15,
                                                             Ratio * (PathPt.X + LeftMergin + RightMergin) + 30,
                                                             Ratio * (PathPt.Y + TopMergin + BottomMergin) + 30));

                // The canvas, frame and background all use the same scaled padded size. Later code
                // uses Waku.Width / X as Ratio.
                Canvas1.Width = Ratio * (PathPt.X + LeftMergin + RightMergin);
                Canvas1.Height = Ratio * (PathPt.Y + TopMergin + BottomMergin);

                // 基準枠の再描画
                Waku.Stroke = System.Windows.Media.Brushes.White;
                // The frame is the Waku rectangle. It is white and its top-left corner is at
                // canvas (0,0).
                Waku.Width = Ratio * (PathPt.X + LeftMergin + RightMergin);
                Waku.Height = Ratio * (PathPt.Y + TopMergin + BottomMergin);

                // 背景画像がある時
                if (BackgroundImage != null)
                {
                    // The image is stretched to the frame, so it covers the whole padded area,
                    // margins included.
                    BackgroundImage.Width = Waku.Width;
                    BackgroundImage.Height = Waku.Height;

                    // The image is added straight after Clear, so it lies beneath the frame, the
                    // shapes and the markers.
                    Canvas1.Children.Add(BackgroundImage);
                    // Group boxes 3 to 7 are disabled and greyed while a background image is
                    // shown, and enabled with the default background otherwise.
                    GroupBox3.IsEnabled = false;
                    GroupBox4.IsEnabled = false;
                    GroupBox5.IsEnabled = false;
                    GroupBox6.IsEnabled = false;
                    GroupBox7.IsEnabled = false;
                    GroupBox3.Background = SystemColors.ControlBrush;
                    GroupBox4.Background = SystemColors.ControlBrush;
                    GroupBox5.Background = SystemColors.ControlBrush;
                    GroupBox6.Background = SystemColors.ControlBrush;
                    GroupBox7.Background = SystemColors.ControlBrush;
                }
                else
                {
                    GroupBox3.IsEnabled = true;
                    GroupBox4.IsEnabled = true;
                    GroupBox5.IsEnabled = true;
                    GroupBox6.IsEnabled = true;
                    GroupBox7.IsEnabled = true;
                    GroupBox3.Background = null;
                    GroupBox4.Background = null;
                    GroupBox5.Background = null;
                    GroupBox6.Background = null;
                    GroupBox7.Background = null;
                }

                // The guides are stretched across the whole frame. Their cross positions are set
                // later, per mode.
                LineX.Y2 = Waku.Height;
                LineY.X2 = Waku.Width;
                // The frame is added after the background and before the shapes, so it appears
                // above the image.
                Canvas1.Children.Add(Waku);

                // オブジェクトを黒で描画
                for (i = 0; i <= MaxObjId; i++)
                {
                    // The bound is inclusive: objects 0 to MaxObjId are drawn in black.
                    DrawObj(i, System.Windows.Media.Brushes.Black);
                }

                // The selected tab chooses the overlay. Tab 0 and any other index get no overlay
                // beyond the black shapes.
                int TabSelectedIndex = TabControl1.SelectedIndex;
                switch (TabSelectedIndex)
                {
                    // Connection-site mode: each site is drawn in black, and the point chosen by
                    // sliders P1 and P2 is drawn in red with crosshair guides.
                    case 1:    // 接続位置編集モード
                        foreach (var cxns in Cxns)
                        {
                            DrawRect(cxns.pt, System.Windows.Media.Brushes.Black);
                        }

                        // 選択している接続位置を赤で描画
                        double a, b;
                        // Guide lines are placed in canvas units, while a and b are computed in
                        // shape units for DrawRect, which adds the margin back and scales by Ratio.
                        LineX.X2 = LineX.X1 = SliderP1.Value / 1000 * Waku.Width;
                        LineY.Y2 = LineY.Y1 = SliderP2.Value / 1000 * Waku.Height;
                        // The slider values run per 1000 of the padded extent. With a padded width
                        // of 400, LeftMergin 50 and P1 at 500, a = 150, and GetCanvasX(150) =
                        // Ratio*200, which is half the canvas width, the same place as LineX.
                        a = SliderP1.Value * (PathPt.X + LeftMergin + RightMergin) / 1000 - LeftMergin;
                        b = SliderP2.Value * (PathPt.Y + TopMergin + BottomMergin) / 1000 - TopMergin;
                        DrawRect(new Point(a, b), System.Windows.Media.Brushes.Red);

                        // Canvasに線X,Yを追加
                        if (Canvas1.Children.IndexOf(LineX) < 0)
                        {
                            // Guides are added only when they are not already children, because
                            // WPF rejects an element that already has a parent panel.
                            Canvas1.Children.Add(LineX);
                        }
                        if (Canvas1.Children.IndexOf(LineY) < 0)
                        {
                            Canvas1.Children.Add(LineY);
                        }
                        break;
                    // Rectangular adjust mode: the X, Y and XY adjust handles are drawn in black,
                    // and the point chosen by sliders A1 (horizontal) and A4 (vertical) is drawn
                    // in red with guides.
                    case 2:   // 直交座標調整モード
                        foreach (var adjs in Adjs)
                        {
                            // initX and initY are used directly as shape coordinates for these
                            // adjust types.
                            if (adjs.adjType == AdjType.TypeX || adjs.adjType == AdjType.TypeY || adjs.adjType == AdjType.TypeXY)
                            {
                                DrawRect(new Point(adjs.initX, adjs.initY), System.Windows.Media.Brushes.Black);
                            }
                        }
                        // a and b are declared in the case 1 section. A switch block shares one
                        // scope, so the other cases reuse them by assignment.
                        LineX.X2 = LineX.X1 = SliderA1.Value / 1000 * Waku.Width;
                        LineY.Y2 = LineY.Y1 = SliderA4.Value / 1000 * Waku.Height;
                        // 調整値を赤でDraw
                        a = SliderA1.Value * (PathPt.X + LeftMergin + RightMergin) / 1000 - LeftMergin;
                        b = SliderA4.Value * (PathPt.Y + TopMergin + BottomMergin) / 1000 - TopMergin;
                        DrawRect(new Point(a, b), System.Windows.Media.Brushes.Red);

                        // Canvasに線X,Yを追加
                        if (Canvas1.Children.IndexOf(LineX) < 0)
                        {
                            Canvas1.Children.Add(LineX);
                        }
                        if (Canvas1.Children.IndexOf(LineY) < 0)
                        {
                            Canvas1.Children.Add(LineY);
                        }
                        break;
                    // Polar adjust mode: handles are placed around the centre of the padded area,
                    // and LineP points to the slider-chosen position.
                    case 3:    // 極座標調整モード
                        double X = PathPt.X + LeftMergin + RightMergin;
                        double Y = PathPt.Y + TopMergin + BottomMergin;
                        // R is half the diagonal of the padded extent. For 300x400, R = 250.
                        double R = Math.Sqrt(X * X + Y * Y) / 2;
                        foreach (var adjs in Adjs)
                        {
                            if (adjs.adjType == AdjType.TypeA || adjs.adjType == AdjType.TypeR || adjs.adjType == AdjType.TypeAR)
                            {
                                // For these types initX is an angle in degrees and initY is a
                                // radius in shape units. Subtracting the margins turns the
                                // padded-area position back into shape coordinates for DrawRect.
                                a = X / 2 + adjs.initY * Math.Cos(adjs.initX * Math.PI / 180) - LeftMergin;
                                b = Y / 2 + adjs.initY * Math.Sin(adjs.initX * Math.PI / 180) - TopMergin;
                                DrawRect(new Point(a, b), System.Windows.Media.Brushes.Black);
                            }
                        }
                        // 調整値を赤でDraw
                        a = SliderB4.Value * R / 1000 * Math.Cos(SliderB1.Value * Math.PI / 1800);
                        // SliderB1 is read in tenths of a degree (PI/1800), and SliderB4 as
                        // per-1000 of R. B1 = 900 gives 90 degrees, so a = 0 and b is positive:
                        // the point lies straight below the centre, because canvas Y grows
                        // downward.
                        b = SliderB4.Value * R / 1000 * Math.Sin(SliderB1.Value * Math.PI / 1800);
                        LineP.X1 = Waku.Width / 2;
                        LineP.Y1 = Waku.Height / 2;
                        // Waku.Width / X equals Ratio, so this scales the shape-unit offset to
                        // canvas units from the frame centre.
                        LineP.X2 = LineP.X1 + a * Waku.Width / X;
                        LineP.Y2 = LineP.Y1 + b * Waku.Height / Y;
                        // The same offset, converted back to shape coordinates. With X = 300, a =
                        // 30 and LeftMergin = 20, the x value is 160.
                        DrawRect(new Point(X / 2 + a - LeftMergin, Y / 2 + b - TopMergin), System.Windows.Media.Brushes.Red);

                        // Canvasに線Pを追加
                        if (Canvas1.Children.IndexOf(LineP) < 0)
                        {
                            Canvas1.Children.Add(LineP);
                        }
                        break;
                    // Autoshape edit mode: it can draw connection sites, path points or both, and
                    // then the selected adjust handle.
                    case 4:    // オートシェイプ編集モード
                        // Connection-site listing: sites listed in ListBoxT2 are drawn in black
                        // and those in ListBoxT3 in lime.
                        if (RadioButtonT1.IsChecked == true)
                        {
                            if ((ListBoxT2.SelectedIndex >= 0) || (ListBoxT3.SelectedIndex >= 0))
                            {
                                SpCxns spc = new SpCxns();
                                int fIndex = -1;
                                // The focus site comes from ListBoxT2 if it has a selection, and
                                // from ListBoxT3 otherwise.
                                if (ListBoxT2.SelectedIndex >= 0)
                                {
                                    fIndex = int.Parse(ListBoxT2.SelectedItem.ToString());
                                }
                                else
                                {
                                    fIndex = int.Parse(ListBoxT3.SelectedItem.ToString());
                                }
                                // A focused ListBoxT3 with a selection overrides the ListBoxT2
                                // choice.
                                if ((ListBoxT3.SelectedIndex >= 0) && (ListBoxT3.IsFocused))
                                {
                                    fIndex = int.Parse(ListBoxT3.SelectedItem.ToString());
                                }

                                // Each site is checked against both lists, and break stops after
                                // the first matching item in each. A site listed in both gets a
                                // black marker and then a lime one on top.
                                foreach (var cxns in Cxns)
                                {
                                    foreach (var y in ListBoxT2.Items)
                                    {
                                        if (int.Parse(y.ToString()) == cxns.id)
                                        {
                                            DrawRect(cxns.pt, System.Windows.Media.Brushes.Black);
                                            break;
                                        }
                                    }
                                    foreach (var y in ListBoxT3.Items)
                                    {
                                        if (int.Parse(y.ToString()) == cxns.id)
                                        {
                                            DrawRect(cxns.pt, System.Windows.Media.Brushes.Lime);
                                            break;
                                        }
                                    }
                                    if (fIndex == cxns.id)
                                    {
                                        // If no site id matches fIndex, spc stays a fresh SpCxns
                                        // and the crosshair goes to its default point.
                                        spc = cxns;
                                    }
                                }
                                // The crosshair marks the focus site in canvas coordinates.
                                LineX.X2 = LineX.X1 = GetCanvasX(spc.pt.X);
                                LineY.Y2 = LineY.Y1 = GetCanvasY(spc.pt.Y);
                                if (Canvas1.Children.IndexOf(LineX) < 0)
                                {
                                    Canvas1.Children.Add(LineX);
                                }
                                if (Canvas1.Children.IndexOf(LineY) < 0)
                                {
                                    Canvas1.Children.Add(LineY);
                                }
                            }
                        }
                        // Path-point listing. This is checked on its own, not as an else of
                        // RadioButtonT1. Items are keys in the format built by IsListBoxT45Item.
                        if (RadioButtonT2.IsChecked == true)
                        {
                            if ((ListBoxT4.SelectedIndex >= 0) || (ListBoxT5.SelectedIndex >= 0))
                            {
                                string sInfo = "";
                                if (ListBoxT4.SelectedIndex >= 0)
                                {
                                    sInfo = ListBoxT4.SelectedItem.ToString();
                                }
                                else
                                {
                                    sInfo = ListBoxT5.SelectedItem.ToString();
                                }
                                if ((ListBoxT5.SelectedIndex >= 0) && (ListBoxT5.IsFocused))
                                {
                                    sInfo = ListBoxT5.SelectedItem.ToString();
                                }
                                // The key fields are sliced back out of the string. "s010123"
                                // gives object 1 from [1,2], segment 12 from [3,3] and point 3
                                // from [6,1]. Keys of another shape make Parse or Substring throw.
                                int objIndex = int.Parse(sInfo.Substring(1, 2));
                                int sptIndex = int.Parse(sInfo.Substring(3, 3));
                                int ptIndex = int.Parse(sInfo.Substring(6, 1));
                                // Every segment of every object is scanned, and the markers are
                                // drawn only for points whose key is in ListBoxT4 or ListBoxT5.
                                for (i = 0; i < Objs.Count; i++)
                                {
                                    for (j = 0; j < Objs[i].spt.Count; j++)
                                    {
                                        int line01Flag = 0;
                                        int line23Flag = 0;
                                        // pt[0] is tested only for the first segment of each
                                        // object.
                                        if (j == 0)
                                        {
                                            if (IsListBoxT45Item(ListBoxT4, i, j, 0))
                                            {
                                                DrawRect(Objs[i].spt[j].pt[0], System.Windows.Media.Brushes.Black);
                                                line01Flag++;
                                            }
                                            if (IsListBoxT45Item(ListBoxT5, i, j, 0))
                                            {
                                                DrawRect(Objs[i].spt[j].pt[0], System.Windows.Media.Brushes.Lime);
                                                line01Flag++;
                                            }
                                        }
                                        switch (Objs[i].spt[j].type)
                                        {
                                            // Closing segments get no point markers.
                                            case Type.TypeClose:
                                                break;
                                            // For a line, only the end point pt[1] can be marked:
                                            // black if it is in ListBoxT4, lime if it is in
                                            // ListBoxT5.
                                            case Type.TypeLine:
                                                if (IsListBoxT45Item(ListBoxT4, i, j, 1))
                                                {
                                                    DrawRect(Objs[i].spt[j].pt[1], System.Windows.Media.Brushes.Black);
                                                }
                                                if (IsListBoxT45Item(ListBoxT5, i, j, 1))
                                                {
                                                    DrawRect(Objs[i].spt[j].pt[1], System.Windows.Media.Brushes.Lime);
                                                }
                                                break;
                                            case Type.TypeBezier:
                                                if (IsListBoxT45Item(ListBoxT4, i, j, 1))
                                                {
                                                    DrawRect(Objs[i].spt[j].pt[1], System.Windows.Media.Brushes.LightSkyBlue);
                                                    // line01Flag reaching 2 marks the first control
                                                    // point as listed, so its handle line to pt[0] is
                                                    // drawn; line23Flag does the same for pt[2] and pt[3].
                                                    line01Flag = 2;
                                                }
                                                if (IsListBoxT45Item(ListBoxT5, i, j, 1))
                                                {
                                                    DrawRect(Objs[i].spt[j].pt[1], System.Windows.Media.Brushes.Lime);
                                                    line01Flag = 2;
                                                }
                                                // The second control point uses the same colours as
                                                // the first: LightSkyBlue from ListBoxT4 and lime
                                                // from ListBoxT5.
                                                if (IsListBoxT45Item(ListBoxT4, i, j, 2))
                                                {
                                                    DrawRect(Objs[i].spt[j].pt[2], System.Windows.Media.Brushes.LightSkyBlue);
                                                    line23Flag = 2;
                                                }
                                                if (IsListBoxT45Item(ListBoxT5, i, j, 2))
                                                {
                                                    DrawRect(Objs[i].spt[j].pt[2], System.Windows.Media.Brushes.Lime);
                                                    line23Flag = 2;
                                                }
                                                // The Bezier end point pt[3] is marked like a line
                                                // end: black, with lime on top when it is also in
                                                // ListBoxT5.
                                                if (IsListBoxT45Item(ListBoxT4, i, j, 3))
                                                {
                                                    DrawRect(Objs[i].spt[j].pt[3], System.Windows.Media.Brushes.Black);
                                                }
                                                if (IsListBoxT45Item(ListBoxT5, i, j, 3))
                                                {
                                                    DrawRect(Objs[i].spt[j].pt[3], System.Windows.Media.Brushes.Lime);
                                                }
                                                if (line01Flag == 2)
                                                {
                                                    DrawLine(Objs[i].spt[j].pt[0], Objs[i].spt[j].pt[1], System.Windows.Media.Brushes.LightSkyBlue);
                                                }
                                                if (line23Flag == 2)
                                                {
                                                    DrawLine(Objs[i].spt[j].pt[2], Objs[i].spt[j].pt[3], System.Windows.Media.Brushes.LightSkyBlue);
                                                }
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                                // The crosshair goes to the point named by the chosen key. Indices
                                // that are out of range for Objs throw.
                                LineX.X2 = LineX.X1 = GetCanvasX(Objs[objIndex].spt[sptIndex].pt[ptIndex].X);
                                LineY.Y2 = LineY.Y1 = GetCanvasY(Objs[objIndex].spt[sptIndex].pt[ptIndex].Y);
                                if (Canvas1.Children.IndexOf(LineX) < 0)
                                {
                                    Canvas1.Children.Add(LineX);
                                }
                                if (Canvas1.Children.IndexOf(LineY) < 0)
                                {
                                    Canvas1.Children.Add(LineY);
                                }
                            }
                        }

                        // The adjust handle selected in ListBoxT1 is drawn in DarkOrange whichever
                        // radio button is checked. If its id is not found, spa stays a fresh
                        // SpAdjs.
                        if (ListBoxT1.SelectedIndex >= 0)
                        {
                            SpAdjs spa = new SpAdjs();
                            int adjID = int.Parse(ListBoxT1.SelectedItem.ToString());
                            foreach (var adjs in Adjs)
                            {
                                if (adjID == adjs.id)
                                {
                                    spa = adjs;
                                    break;
                                }
                            }
                            // Rectangular types use initX and initY as coordinates. Every other
                            // type is placed by the polar formula used in case 3.
                            if (spa.adjType == AdjType.TypeX || spa.adjType == AdjType.TypeY || spa.adjType == AdjType.TypeXY)
                            {
                                DrawRect(new Point(spa.initX, spa.initY), System.Windows.Media.Brushes.DarkOrange);
                            }
                            else
                            {
                                // X, Y and R are declared in case 3. Its initializers do not run
                                // on this path, so they are assigned here before use.
                                X = PathPt.X + LeftMergin + RightMergin;
                                Y = PathPt.Y + TopMergin + BottomMergin;
                                R = Math.Sqrt(X * X + Y * Y) / 2;
                                a = X / 2 + spa.initY * Math.Cos(spa.initX * Math.PI / 180) - LeftMergin;
                                b = Y / 2 + spa.initY * Math.Sin(spa.initX * Math.PI / 180) - TopMergin;
                                DrawRect(new Point(a, b), System.Windows.Media.Brushes.DarkOrange);
                            }
                        }

                        break;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 表示用座標を取得する
        /// </summary>
        /// <param name="x">図形原点からのX座標</param>
        /// <returns>余白付きの表示用座標</returns>
        public double GetCanvasX(double x)
        {
            // Maps a shape X to the canvas. With Ratio 1.5 and LeftMergin 20, x = 100 gives 180.
            return (Ratio * (x + LeftMergin));
        }

        /// <summary>
        /// 表示用座標を取得する
        /// </summary>
        /// <param name="y">図形原点からのY座標</param>
        /// <returns>余白付きの表示用座標</returns>
        public double GetCanvasY(double y)
        {
            // Maps a shape Y to the canvas in the same way, using TopMergin.
            return (Ratio * (y + TopMergin));
        }

        /// <summary>
        /// Linear search of Adjs. It returns the index of the first adjust with this id, or -1 when
        /// there is none.
        /// </summary>
        public int GetAdjById(int id)
        {
            for (int i = 0; i < Adjs.Count; i++)
            {
                if (id == Adjs[i].id)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Tests whether a list box holds the point key for object oid, segment sid and point pid,
        /// comparing each item's ToString to the key.
        /// </summary>
        public bool IsListBoxT45Item(ListBox listBox, int oid, int sid, int pid)
        {
            // The fields are zero-padded to a fixed width: oid 1, sid 12, pid 3 gives "s010123".
            // Values wider than their field widen the key and break the fixed slicing in ReDraw.
            string key = string.Format("s{0:00}{1:000}{2:0}", oid, sid, pid);
            foreach (var j in listBox.Items)
            {
                if (j.ToString() == key)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens a .pptx file, extracts it, builds the shape data from the first slide, fills the
        /// list boxes and redraws.
        /// </summary>
        private async void MenuItem1_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "pptx files (*.pptx)|*.pptx|All files (*.*)|*.*";
  
            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    isMenuSelecting = true;
                    FileName = openFileDialog.FileName;
                    // Extraction goes to a temp folder next to the executable. Its contents are
                    // replaced on every load.
                    string srcFolder = Path.Combine(ExeFolder, "temp");
                    if (Directory.Exists(srcFolder))
                    {
                        // The old folder is removed first because ZipFile.ExtractToDirectory
                        // throws when a file it would write already exists.
                        Directory.Delete(srcFolder, true);
                    }
                    Directory.CreateDirectory(srcFolder);

                    // A .pptx file is a zip archive, so it can be unpacked directly.
                    ZipFile.ExtractToDirectory(FileName, srcFolder);
                    // Only the first slide's XML is passed to SetObject.
                    string nextFile = Path.Combine(srcFolder, @"ppt\slides\slide1.xml");
                    SetObject(nextFile);

                    // Each connection site id is added to ListBoxP1, and the first item is
                    // selected and scrolled into view.
                    foreach (var cxns in Cxns)
                    {
                        ListBoxP1.Items.Add(cxns.id);
                        ListBoxP1.SelectedIndex = 0;
                        ListBoxP1.ScrollIntoView(ListBoxP1.SelectedItem);
                    }

                    // Every adjust id goes to ListBoxT1. Rectangular types also go to ListBoxA1
                    // and polar types to ListBoxB1.
                    foreach (var adjs in Adjs)
                    {
                        ListBoxT1.Items.Add(adjs.id);
                        ListBoxT1.SelectedIndex = 0;
                        ListBoxT1.ScrollIntoView(ListBoxT1.SelectedItem);
                        switch (adjs.adjType)
                        {
                            case AdjType.TypeX:
                            case AdjType.TypeY:
                            case AdjType.TypeXY:
                                ListBoxA1.Items.Add(adjs.id);
                                ListBoxA1.SelectedIndex = 0;
                                ListBoxA1.ScrollIntoView(ListBoxA1.SelectedItem);
                                break;
                            case AdjType.TypeA:
                            case AdjType.TypeR:
                            case AdjType.TypeAR:
                                ListBoxB1.Items.Add(adjs.id);
                                ListBoxB1.SelectedIndex = 0;
                                ListBoxB1.ScrollIntoView(ListBoxB1.SelectedItem);
                                break;
                        }
                    }
                    // ReDraw runs after the list boxes are filled, because the tab-4 overlay reads
                    // their selections.
                    ReDraw();
                }
                catch (Exception ex)
                {
                    // Any failure during extraction, parsing or drawing is shown in an error
                    // dialog instead of being thrown on.
                    MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    // The flag stays set for a further 100 ms, even after a failure. The await
                    // keeps the UI thread free during the wait.
                    await System.Threading.Tasks.Task.Delay(100);
                    isMenuSelecting = false;
                }
            }
        }
        /// <summary>
        /// Turns a shape value into an integer string, adding the margin for X and Y. The cast to
        /// long truncates toward zero.
        /// </summary>
        public string GetMerginedPoint(double pos, char xy)
        {
            switch (xy)
            {
                case 'X':
                    // With LeftMergin 100, pos 12.7 gives "112".
                    return ((long)(pos + LeftMergin)).ToString();
                case 'Y':
                    return ((long)(pos + TopMergin)).ToString();
                case 'A':
                    // The value is scaled by 60000: 45.5 gives "2730000".
                    return ((long)(pos * 60000)).ToString();
                default:
                    // Any other selector character returns the truncated value with no margin or
                    // scaling.
                    return ((long)pos).ToString();
            }
        }
    }
}
