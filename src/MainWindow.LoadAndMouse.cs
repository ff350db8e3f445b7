/*
 * Loads a shape description from an XML text file into the window's shared geometry tables, and
 * handles mouse input on the drawing canvas. SetObject reads the file and splits it into one tag
 * per line. It stores the w and h guides in Gds2, then either loads and crops a referenced picture
 * (through the relationship file and SetObjectForImage or SetCustGeom) or reads the custom
 * geometry with SetCustGeom. AddGd2 resolves each guide operand against entries already in Gds2,
 * so GetGds2, GetPoint and SetAhToSp see only values stored earlier. The mouse handlers share
 * SelectArea, SelectAreaSt, isAreaSelecting and BPos to drive a rubber-band selection when
 * TabControl1 is on index 4; in other tabs a left click sets margins or slider values.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml.Linq;


namespace OfficeShapeTool
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Loads one shape file. InitValue runs first, and the w and h guides are stored before any
        /// geometry is read, because later formulas and points look names such as "w" and "h" up in
        /// Gds2 by key. Parse errors and the exception thrown when no picture path is found all
        /// reach the caller through the final catch.
        /// </summary>
        public void SetObject(string filename)
        {
            //ファイル読み込み、オブジェクト設定
            try
            {
                InitValue();      //初期化

                // Removing carriage returns first means the later split on "\n" alone gives lines
                // without a trailing "\r", so exact comparisons such as line == "<p:spPr>" in
                // SetObjectForImage can match.
                string filetxt = File.ReadAllText(filename).Replace("\r", "");      //改行削除

                string[] delimiter = { "\n" };      //改行抽出用
                // Inserting a newline after every '>' starts each tag on its own entry. For
                // example, `<a:off x="0" y="0"/><a:ext cx="5" cy="5"/>` yields the two tags and a
                // trailing empty string. SetObjectForImage skips empty entries.
                string[] txtSplited = filetxt.Replace(">", ">\n").Split(delimiter, StringSplitOptions.None);      //複数行の配列

                // Only the first path element in the text is examined, and this search finds it
                // only when w is its first attribute. A path that starts with h goes to the else
                // branch, and a path with neither attribute leaves w and h out of Gds2.
                int index0 = filetxt.IndexOf("<a:path w", 0);      //w,h設定

                if (index0 >= 0)
                {

                    int index1 = filetxt.IndexOf(">", index0);

                    char[] txt1 = { '"' };
                    // Splitting the tag on the double quote puts the attribute values at odd
                    // indexes. `<a:path w="21600" h="21600">` gives "<a:path w=", "21600", " h=",
                    // "21600", ">", so path[1] is w and path[3] is h.
                    string[] path = filetxt.Substring(index0, index1 - index0 + 1).Split(txt1);
                    SpGds2 obj1w = new SpGds2();
                    SpGds2 obj1h = new SpGds2();

                    obj1w.id = -1;
                    obj1w.mode = 'Z';
                    obj1w.calcType = "val";
                    obj1w.val1 = path[1];
                    obj1w.val2 = "";
                    obj1w.val3 = "";
                    // int.Parse throws FormatException on a non-integer width, and the exception
                    // propagates out of SetObject. A width of 0 is replaced by 1 in both val1 and
                    // num, so the stored w is never 0.
                    obj1w.num = int.Parse(path[1]);
                    if (obj1w.num == 0)
                    {
                        obj1w.val1 = "1";
                        obj1w.num = 1;
                    }
                    // The id -1, mode 'Z' and calcType "val" mark w as a plain value with no
                    // handle id. GetGds2("w") returns its num.
                    Gds2.Add("w", obj1w);
                    // When the second quoted value is h it is read, whatever attributes follow.
                    // Otherwise h is set to 1.
                    if (path.Length >= 5 && path[2].Trim() == "h=")
                    {
                        obj1h.id = -1;
                        obj1h.mode = 'Z';
                        obj1h.calcType = "val";
                        obj1h.val1 = path[3];
                        obj1h.val2 = "";
                        obj1h.val3 = "";
                        obj1h.num = int.Parse(path[3]);
                        if (obj1h.num == 0)
                        {
                            obj1h.val1 = "1";
                            obj1h.num = 1;
                        }
                        Gds2.Add("h", obj1h);
                    }
                    else
                    {
                        // With no h attribute, h defaults to 1, the same value used for a zero
                        // height.
                        obj1h.id = -1;
                        obj1h.mode = 'Z';
                        obj1h.calcType = "val";
                        obj1h.val1 = "1";
                        obj1h.val2 = "";
                        obj1h.val3 = "";
                        obj1h.num = 1;
                        Gds2.Add("h", obj1h);
                    }
                }
                else
                {
                    // When h is the first attribute, it is the first quoted value, so h comes from
                    // path[1] and w is set to 1.
                    index0 = filetxt.IndexOf("<a:path h", 0);
                    if (index0 >= 0)
                    {

                        int index1 = filetxt.IndexOf(">", index0);

                        char[] txt1 = { '"' };
                        string[] path = filetxt.Substring(index0, index1 - index0 + 1).Split(txt1);
                        SpGds2 obj1w = new SpGds2();
                        SpGds2 obj1h = new SpGds2();

                        obj1w.id = -1;
                        obj1w.mode = 'Z';
                        obj1w.calcType = "val";
                        obj1w.val1 = "1";
                        obj1w.val2 = "";
                        obj1w.val3 = "";
                        obj1w.num = 1;
                        Gds2.Add("w", obj1w);
                        obj1h.id = -1;
                        obj1h.mode = 'Z';
                        obj1h.calcType = "val";
                        obj1h.val1 = path[1];
                        obj1h.val2 = "";
                        obj1h.val3 = "";
                        obj1h.num = int.Parse(path[1]);
                        if (obj1h.num == 0)
                        {
                            obj1h.val1 = "1";
                            obj1h.num = 1;
                        }
                        Gds2.Add("h", obj1h);

                    }
                }

                // A picture fill is detected by the first blip carrying an r:embed attribute. The
                // relationship id is then the first quoted value of that tag, path[1] below.
                int index2 = filetxt.IndexOf("<a:blip r:embed", 0);      //blip r:embed検出

                if (index2 >= 0)
                {      //画像

                    string filepath = "";
                    double wstart_per = 0;          //左開始位置
                    double hstart_per = 0;          //上開始位置
                    double twidth_per = 0;          //表示対象幅
                    double theight_per = 0;         //表示対象高さ


                    int index1 = filetxt.IndexOf(">", index2);

                    char[] txt1 = { '"' };
                    string[] path = filetxt.Substring(index2, index1 - index2 + 1).Split(txt1);
                    string xmlpath = System.IO.Path.GetDirectoryName(filename);

                    // The relationships are read from the fixed name _rels\slide1.xml.rels beside
                    // the loaded file and split one tag per entry, like the shape text.
                    // File.ReadAllText throws if that file is absent.
                    string[] txtrels = File.ReadAllText(System.IO.Path.Combine(xmlpath, @"_rels\slide1.xml.rels")).Replace(">", ">\n").Split(delimiter, StringSplitOptions.None);
                    foreach (string line in txtrels)
                    {
                        // The id is matched together with its quotes, so for example "rId1" does
                        // not match a line that carries "rId10".
                        if (line.IndexOf("\"" + path[1] + "\"") >= 0)
                        {
                            char[] lineDelimiter = { ' ' };
                            // Splitting the Relationship tag on spaces isolates the token that
                            // begins with Target. The quote split then puts its value at
                            // l2path[1].
                            string[] linepath = line.Split(lineDelimiter);
                            foreach (string l2 in linepath)
                            {
                                if (l2.StartsWith("Target"))
                                {
                                    char[] l2Delimiter = { '"' };
                                    string[] l2path = l2.Split(l2Delimiter);
                                    // The base path "...\slides\_rels" has no trailing separator,
                                    // so URI resolution drops the "_rels" segment. A Target of
                                    // "../media/image1.png" therefore resolves against the folder
                                    // holding the loaded file, for example giving
                                    // C:\pkg\ppt\media\image1.png for C:\pkg\ppt\slides.
                                    filepath = new Uri(new Uri(xmlpath + @"\_rels"), l2path[1]).LocalPath;
                                    break;
                                }
                            }
                            // Only the first relationship line that carries the id is used,
                            // whether or not a Target was found in it.
                            break;
                        }
                    }

                    if (filepath == "")
                    {
                        Header = "";
                        Trailer = "";
                        throw new Exception("画像の取得に失敗しました");
                    }

                    // With a preset geometry, SetObjectForImage builds a rectangle outline from
                    // a:ext; otherwise SetCustGeom reads the outline. The tuple from either call
                    // is used the same way below: left, top, right and bottom amounts in percent,
                    // where 0 leaves that side uncropped.
                    if (filetxt.IndexOf("<a:prstGeom ") >= 0)
                    {
                        (wstart_per, hstart_per, twidth_per, theight_per) = SetObjectForImage(filename, txtSplited);       //画像表示範囲の取得
                    }
                    else
                    {
                        (wstart_per, hstart_per, twidth_per, theight_per) = SetCustGeom(txtSplited);       //blip r:embed以下の座標情報
                    }

                    BitmapImage objBitmapImage = new BitmapImage();
                    // With CacheOption OnLoad, EndInit decodes the whole image while the stream is
                    // still open. The using block can then close the file and the bitmap stays
                    // usable.
                    using (FileStream fileStream = File.OpenRead(filepath))
                    {
                        objBitmapImage.BeginInit();
                        objBitmapImage.CacheOption = BitmapCacheOption.OnLoad;        // Windows がファイル内容を解放できるようにします
                        objBitmapImage.StreamSource = fileStream;
                        objBitmapImage.EndInit();
                        fileStream.Close();
                    }
                    // Example: for a 1000 by 800 pixel image with l=10, t=5, r=20 and b=0, the
                    // left start is 100, the width 1000 - 200 - 100 = 700, the top start 40 and
                    // the height 800 - 0 - 40 = 760. So r and b are insets from the right and
                    // bottom edges, not widths.
                    wstart_per = objBitmapImage.PixelWidth * wstart_per / 100;        //0～100で指定されているので画像の幅に合わせて変換
                    hstart_per = objBitmapImage.PixelHeight * hstart_per / 100;       //0～100で指定されているので画像の高さに合わせて変換
                    twidth_per = objBitmapImage.PixelWidth - objBitmapImage.PixelWidth * twidth_per / 100 - wstart_per;         //0～100で指定されているので画像の幅に合わせて変換
                    theight_per = objBitmapImage.PixelHeight - objBitmapImage.PixelHeight * theight_per / 100 - hstart_per;     //0～100で指定されているので画像の高さに合わせて変換

                    BackgroundImage = new Image();
                    BackgroundImage.Stretch = System.Windows.Media.Stretch.Fill;
                    // The casts truncate each value toward zero. With Stretch Fill, the cropped
                    // region is scaled to whatever size the Image is given.
                    BackgroundImage.Source = new CroppedBitmap(objBitmapImage, new System.Windows.Int32Rect(
                        (int)wstart_per, (int)hstart_per, (int)twidth_per, (int)theight_per));
                    // Setting BackgroundImage also switches off margin editing:
                    // Window_PreviewMouseLeftButtonUp returns early in tab 0 while BackgroundImage
                    // is not null.
                    Waku.Fill = System.Windows.Media.Brushes.Transparent;
                    MenuItem4.IsEnabled = false;
                }
                else
                {      //画像以外
                    // Without a picture, the crop tuple returned by SetCustGeom is not needed and
                    // is discarded.
                    SetCustGeom(txtSplited);       //blip r:embed以下の座標情報
                }

            }
            //エラーハンドリング
            catch
            {
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }

        }

        /// <summary>
        /// Walks the tag lines with a three-state cursor in StatusMode. State 0 appends each line
        /// to Header until "&lt;p:spPr&gt;"; state 1 reads the geometry until
        /// "&lt;/a:prstGeom&gt;"; state 2 appends every later line to Trailer. The two marker
        /// lines, and all lines read in state 1, go into neither Header nor Trailer. Header and
        /// Trailer are extended with +=, so they grow from whatever text they held on entry.
        /// </summary>
        public (double, double, double, double) SetObjectForImage(string filename, string[] xmlTxt)
        {
            //画像表示範囲などの取得
            try
            {

                int StatusMode = 0;            //0 blipまで

                double wstart_per = 0;          //左開始位置
                double hstart_per = 0;          //上開始位置
                double twidth_per = 0;          //表示対象幅
                double theight_per = 0;         //表示対象高さ

                foreach (var line in xmlTxt)
                {
                    if (line.Length > 0)
                    {

                        //表示範囲
                        if (line.StartsWith("<a:srcRect "))
                        {
                            // The crop is read before the state switch, so a srcRect anywhere in
                            // the text counts, and a later srcRect overwrites an earlier one.
                            char[] cArySpace = { ' ' };
                            char[] cAryQuot = { '"' };
                            string[] sAryPath = line.Split(cArySpace);
                            foreach (string l2 in sAryPath)
                            {
                                string[] sArySrcRect = l2.Split(cAryQuot);
                                // Each space-separated token is classified by its first character;
                                // the tag-name token starts with '<' and matches no case. For
                                // `b="5000"/>` the quote split still puts 5000 at index 1.
                                // Dividing by 1000 turns l="10000" into 10, which SetObject treats
                                // as 10 percent.
                                switch (l2[0])
                                {
                                    case 'l':
                                        wstart_per = double.Parse(sArySrcRect[1]) / 1000;
                                        break;
                                    case 't':
                                        hstart_per = double.Parse(sArySrcRect[1]) / 1000;
                                        break;
                                    case 'r':
                                        twidth_per = double.Parse(sArySrcRect[1]) / 1000;
                                        break;
                                    case 'b':
                                        theight_per = double.Parse(sArySrcRect[1]) / 1000;
                                        break;
                                }

                            }

                        }

                        switch (StatusMode)
                        {
                            case 0:
                                // Only an exact "<p:spPr>" tag without attributes ends state 0. If
                                // it never appears, every line goes to Header and no geometry is
                                // read.
                                if (line == "<p:spPr>")
                                {
                                    StatusMode = 1;
                                }
                                else
                                {
                                    //ヘッダー部分を記録
                                    Header += line;
                                }
                                break;
                            case 1:
                                // State 1 ends only at a separate "</a:prstGeom>" line; until then
                                // no line reaches Trailer.
                                if (line == "</a:prstGeom>")     //画像部分は取得対象外にしているので処理の対象から抜ける
                                {
                                    StatusMode = 2;

                                }
                                else
                                {
                                    //調整ハンドル付きの図形は対象外
                                    if (line.StartsWith("<a:ahXY "))
                                    {
                                        // A shape with a handle position aborts the whole load.
                                        // Header and Trailer are emptied before the exception
                                        // leaves through SetObject, so the text gathered so far is
                                        // dropped.
                                        Header = "";
                                        Trailer = "";
                                        throw new Exception("調整ハンドル付きの図形の読み込みは対象外です。");
                                    }

                                    //<a:off取得
                                    if (line.StartsWith("<a:off "))
                                    {
                                        // GetPoint takes the first two quoted values, so `<a:off
                                        // x="10" y="20"/>` gives (10, 20). A value that is not a
                                        // Gds2 key is parsed as an integer literal.
                                        OffPt = GetPoint(line);
                                    }

                                    //<a:ext取得
                                    if (line.StartsWith("<a:ext "))
                                    {
                                        // PathPt, the path size, is set to the same extent, so
                                        // here the path coordinates equal the shape size. Each
                                        // a:ext line met in state 1 adds one more object.
                                        ExtPt = GetPoint(line);
                                        PathPt = GetPoint(line);
                                        Objs.Add(new SpObj());
                                        // The new object is reached as Objs[MaxObjId]. This relies
                                        // on MaxObjId being Objs.Count - 1 after the increment, so
                                        // that each object's id equals its list index.
                                        MaxObjId++;
                                        Objs[MaxObjId].id = MaxObjId;

                                        // The outline is the extent rectangle. For cx=100 and
                                        // cy=50 the corners are (0,0), (100,0), (100,50) and
                                        // (0,50). The loop emits three line segments between
                                        // consecutive corners, then a close segment runs from
                                        // (0,50) back to (0,0).
                                        Point[] pt4 = new Point[]
                                            {
                                                new Point(0, 0),
                                                new Point(PathPt.X,0),
                                                new Point(PathPt.X,PathPt.Y),
                                                new Point(0,PathPt.Y)
                                            };

                                        for (int i = 1; i < 4; i++)
                                        {
                                            SpPoints sptTemp2 = NewSpPoint();
                                            sptTemp2.parentId = MaxObjId;
                                            sptTemp2.type = Type.TypeLine;
                                            sptTemp2.pt[0] = pt4[i - 1];
                                            sptTemp2.pt[1] = pt4[i];
                                            Objs[MaxObjId].spt.Add(sptTemp2);
                                        }

                                        SpPoints sptTemp3 = NewSpPoint();
                                        sptTemp3.parentId = MaxObjId;
                                        sptTemp3.type = Type.TypeClose;
                                        sptTemp3.pt[0] = pt4[3];
                                        sptTemp3.pt[1] = pt4[0];
                                        Objs[MaxObjId].spt.Add(sptTemp3);
                                    }
                                }

                                break;
                            default:
                                Trailer += line;
                                break;
                        }
                    }
                }
                // Sides with no srcRect attribute stay 0, which SetObject turns into an uncropped
                // edge.
                return (wstart_per, hstart_per, twidth_per, theight_per);
            }
            //エラーハンドリング
            catch
            {
                throw;
            }


        }

        /// <summary>
        /// Finds the current position of a connection site by scanning Gds for entries with the
        /// site's id and mode 'X' or 'Y', and taking their nowPos. A coordinate with no matching
        /// entry stays -1. The scan stops only once both values are non-negative, so a later match
        /// can replace an earlier negative one.
        /// </summary>
        public Point GetCxnPt(SpCxns cxn)
        {

            double wX = -1;
            double wY = -1;
            foreach (SpGds gds in Gds)
            {
                if (gds.id == cxn.id && gds.mode == 'X')
                {
                    wX = gds.nowPos;
                }
                if (gds.id == cxn.id && gds.mode == 'Y')
                {
                    wY = gds.nowPos;
                }
                if (wX >= 0 && wY >= 0)
                {
                    break;
                }
            }

            return new Point(wX, wY);
        }

        /// <summary>
        /// Builds an edit point with neutral handle data in all four slots: adjType TypeX, denomX,
        /// denomY, numeX and numeY all 1, and ahIdX and ahIdY -1, the same value getIdMode returns
        /// for a value without an id. SetAhToSp and the rectangle builder above then overwrite
        /// individual slots or points.
        /// </summary>
        public SpPoints NewSpPoint()
        {
            SpPoints spt = new SpPoints();

            spt.adjType[0] = spt.adjType[1] = spt.adjType[2] = spt.adjType[3] = AdjType.TypeX;
            spt.denomX[0] = spt.denomY[0] = spt.numeX[0] = spt.numeY[0] = 1;
            spt.denomX[1] = spt.denomY[1] = spt.numeX[1] = spt.numeY[1] = 1;
            spt.denomX[2] = spt.denomY[2] = spt.numeX[2] = spt.numeY[2] = 1;
            spt.denomX[3] = spt.denomY[3] = spt.numeX[3] = spt.numeY[3] = 1;

            spt.ahIdX[0] = spt.ahIdX[1] = spt.ahIdX[2] = spt.ahIdX[3] = -1;
            spt.ahIdY[0] = spt.ahIdY[1] = spt.ahIdY[2] = spt.ahIdY[3] = -1;

            return spt;

        }

        /// <summary>
        /// Attaches handle data from a quoted x/y pair to one slot of an edit point. For x, the id
        /// after the last X, Y, A or R selects "adjcalc2A"+id (TypeAR) or, failing that,
        /// "adjcalc1X"+id (TypeXY) in Gds2. For y, "adjcalc2R"+id and "adjcalc1Y"+id work the same
        /// way, and a y match overwrites the adjType set from x. Any failure is replaced by one
        /// generic exception, so the original error is not passed on.
        /// </summary>
        public SpPoints SetAhToSp(SpPoints spt1, string v, int index)
        {
            //エディットポイントへの調整ハンドル情報設定
            try
            {

                char[] delimiter = { '"' };
                string[] path = v.Split(delimiter);
                // A value such as "g1X7" gives id "7" and looks up "adjcalc2A7". A literal such as
                // "5400" contains none of the letters, so it yields "" and that coordinate keeps
                // its defaults.
                string tempKey = getIdMode2(path[1]).id;

                //X
                if (tempKey != "")
                {
                    if (Gds2.ContainsKey("adjcalc2A" + tempKey))
                    {
                        SpGds2 tempGds2 = Gds2["adjcalc2A" + tempKey];
                        spt1.adjType[index] = AdjType.TypeAR;
                        spt1.ahIdX[index] = getIdMode(tempGds2.val1).id;
                        // val2 and val3 must be integer literals here. A name in either makes
                        // int.Parse throw, and the catch turns that into the generic error.
                        spt1.numeX[index] = int.Parse(tempGds2.val2);
                        spt1.denomX[index] = int.Parse(tempGds2.val3);
                    }
                    else if (Gds2.ContainsKey("adjcalc1X" + tempKey))
                    {
                        SpGds2 tempGds2 = Gds2["adjcalc1X" + tempKey];
                        spt1.adjType[index] = AdjType.TypeXY;
                        spt1.ahIdX[index] = getIdMode(tempGds2.val1).id;
                        spt1.numeX[index] = int.Parse(tempGds2.val2);
                        spt1.denomX[index] = int.Parse(tempGds2.val3);
                    }
                }

                //Y
                tempKey = getIdMode2(path[3]).id;
                if (tempKey != "")
                {
                    if (Gds2.ContainsKey("adjcalc2R" + tempKey))
                    {
                        SpGds2 tempGds2 = Gds2["adjcalc2R" + tempKey];
                        spt1.adjType[index] = AdjType.TypeAR;
                        spt1.ahIdY[index] = getIdMode(tempGds2.val1).id;
                        spt1.numeY[index] = int.Parse(tempGds2.val2);
                        spt1.denomY[index] = int.Parse(tempGds2.val3);
                    }
                    else if (Gds2.ContainsKey("adjcalc1Y" + tempKey))
                    {
                        SpGds2 tempGds2 = Gds2["adjcalc1Y" + tempKey];
                        spt1.adjType[index] = AdjType.TypeXY;
                        spt1.ahIdY[index] = getIdMode(tempGds2.val1).id;
                        spt1.numeY[index] = int.Parse(tempGds2.val2);
                        spt1.denomY[index] = int.Parse(tempGds2.val3);
                    }
                }
                return spt1;
            }
            //エラーハンドリング
            catch
            {
                throw new Exception("エディットポイントへの調整ハンドル情報設定に失敗しました。");
            }
        }

        /// <summary>
        /// Resolves a value that is either a Gds2 key or an integer literal: "w" returns
        /// Gds2["w"].num and "21600" returns 21600. Keys are checked first. Text that is neither a
        /// key nor an integer throws FormatException.
        /// </summary>
        public int GetGds2(string key)
        {
            //Gds2の数値取得
            try
            {

                //数値の場合はそのまま渡す
                if (Gds2.ContainsKey(key) == false)
                {
                    return int.Parse(key);
                }

                // int.MinValue is the num AddGd2 leaves when a formula was not computed, so
                // reading such a guide throws here instead of returning that value.
                int wInt = Gds2[key].num;
                if (wInt == int.MinValue)
                {
                    throw new Exception("値の取得に失敗しました。");
                }
                return wInt;
            }
            //エラーハンドリング
            catch
            {
                throw;
            }
        }

        public Point GetPoint(string txt)
        {
            //文字列から座標の取得
            try
            {
                char[] delimiter = { '"' };
                string[] path = txt.Split(delimiter);
                // x and y are the first two quoted values, in attribute order. `<a:ext cx="w"
                // cy="h"/>` therefore resolves through Gds2 to the stored w and h.
                return new Point(GetGds2(path[1]), GetGds2(path[3]));
            }
            //エラーハンドリング
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Splits at the last uppercase X, Y, A or R found anywhere in the key, so "g1X12" gives
        /// (12, 'X'). A key such as "wd2" with none of them gives (-1, ' '). The text after the
        /// letter must be an integer, or int.Parse throws; this includes an empty tail as in "hX".
        /// </summary>
        public (int id, char mode) getIdMode(string key)
        {
            //Idとモード分割
            //最後にX,Y,A,Rが付いてればIDも存在する
            //最後に文字列が付いていなければ-1（ID無しの値）を返す
            int wId = key.LastIndexOfAny(new char[] { 'X', 'Y', 'A', 'R' });
            if (wId < 0)
            {
                return (-1, ' ');
            }

            int wN = int.Parse(key.Substring(1 + wId));
            char wM = key[wId];
            return (wN, wM);
        }

        /// <summary>
        /// Uses the same split as getIdMode but keeps the tail as text, so "g1X12" gives ("12",
        /// 'X') and a non-numeric tail is returned instead of throwing. SetAhToSp uses the tail to
        /// build Gds2 keys.
        /// </summary>
        public (string id, char mode) getIdMode2(string key)
        {
            //Idとモード分割
            //最後にX,Y,A,Rが付いてればIDも存在する
            //最後に文字列が付いていなければ空文字（ID無しの値）を返す
            int wId = key.LastIndexOfAny(new char[] { 'X', 'Y', 'A', 'R' });
            if (wId < 0)
            {
                return ("", ' ');
            }

            string wN = key.Substring(1 + wId);
            char wM = key[wId];
            return (wN, wM);
        }

        public void AddGd2(string txt)
        {
            //Gds2の登録
            try
            {
                char[] delimiter = { '"' };
                string[] path = txt.Split(delimiter);

                string wId = path[1];
                char[] delimiter2 = { ' ' };
                string[] path2 = path[3].Split(delimiter2);

                // id and mode come from the name through getIdMode. A name containing X, Y, A or R
                // that is not followed by an integer makes this throw.
                SpGds2 tempObj = new SpGds2();
                (tempObj.id, tempObj.mode) = getIdMode(wId);
                tempObj.calcType = path2[0];
                tempObj.val1 = path2[1];
                if (path2.Length > 2)
                {
                    tempObj.val2 = path2[2];
                }
                else
                {
                    tempObj.val2 = "";
                }
                if (path2.Length > 3)
                {
                    tempObj.val3 = path2[3];
                }
                else
                {
                    tempObj.val3 = "";
                }
                // num starts at int.MinValue and keeps it when the operation is unknown, or when a
                // checked operand did not resolve.
                tempObj.num = int.MinValue;

                // An empty operand stays int.MinValue. A non-empty operand is parsed as an
                // integer; failing that, a Gds2 entry of that name supplies its num. int.TryParse
                // writes 0 to its out argument on failure, so an operand that is neither an
                // integer nor a known name becomes 0, not int.MinValue.
                int[] tempNum = new int[3] { int.MinValue, int.MinValue, int.MinValue };
                if (tempObj.val1.Length > 0)
                {
                    if (!int.TryParse(tempObj.val1, out tempNum[0]))
                    {
                        if (Gds2.ContainsKey(tempObj.val1))
                        {
                            tempNum[0] = Gds2[tempObj.val1].num;
                        }
                    }
                }
                if (tempObj.val2.Length > 0)
                {
                    if (!int.TryParse(tempObj.val2, out tempNum[1]))
                    {
                        if (Gds2.ContainsKey(tempObj.val2))
                        {
                            tempNum[1] = Gds2[tempObj.val2].num;
                        }
                    }
                }
                if (tempObj.val3.Length > 0)
                {
                    if (!int.TryParse(tempObj.val3, out tempNum[2]))
                    {
                        if (Gds2.ContainsKey(tempObj.val3))
                        {
                            tempNum[2] = Gds2[tempObj.val3].num;
                        }
                    }
                }

                switch (tempObj.calcType)
                {
                    case "val":
                        tempObj.num = tempNum[0];
                        break;
                    case "pin":
                        // For "pin", the second operand is clamped between the first and the
                        // third. For example, pin 0 150 100 gives 100.
                        if (tempNum[0] != int.MinValue && tempNum[1] != int.MinValue && tempNum[2] != int.MinValue)
                        {
                            tempObj.num = tempNum[1] < tempNum[0] ? tempNum[0] : Math.Min(tempNum[1], tempNum[2]);
                        }
                        break;
                    case "+-":
                        if (tempNum[0] != int.MinValue && tempNum[1] != int.MinValue && tempNum[2] != int.MinValue)
                        {
                            tempObj.num = tempNum[0] + tempNum[1] - tempNum[2];
                        }
                        break;
                    case "*/":
                        if (tempNum[2] == 0)
                        {
                            tempNum[0] = 0;
                            tempNum[2] = 1;
                        }
                        if (tempNum[0] != int.MinValue && tempNum[1] != int.MinValue && tempNum[2] != int.MinValue)
                        {
                            tempObj.num = (int)(tempNum[0] * ((double)tempNum[1] / tempNum[2]));
                        }
                        break;
                    // Angles are in 60000ths of a degree. cos, sin, at2 and mod skip the
                    // int.MinValue check. For example, "cos 100 5400000" is 100 * cos(90 degrees),
                    // which truncates to 0.
                    case "cos":     //cos
                        //val1*cos(val2/60000* PI()/180)
                        tempObj.num = (int)(tempNum[0] * Math.Cos(((double)tempNum[1] / 60000) * Math.PI / 180));
                        break;
                    case "sin":     //sin
                        //val1*sin(val2/60000* PI()/180)
                        tempObj.num = (int)(tempNum[0] * Math.Sin(((double)tempNum[1] / 60000) * Math.PI / 180));
                        break;
                    // Atan2 takes the second operand first: "at2 1 1" is 45 degrees, stored as
                    // 2700000.
                    case "at2":     //arctan
                        //ATAN2(val2,val1)*180/PI()*60000
                        tempObj.num = (int)(Math.Atan2(tempNum[1], tempNum[0]) * 180 / Math.PI * 60000);
                        break;
                    // "mod 3 4 0" gives 5. Each square is computed in double, so large operands do
                    // not overflow int.
                    case "mod":     //sqrt
                        //SQRT(val1^2+val2^2+val3^2)
                        tempObj.num = (int)Math.Sqrt((double)tempNum[0] * tempNum[0] + (double)tempNum[1] * tempNum[1] + (double)tempNum[2] * tempNum[2]);
                        break;
                }

                // A guide with an unknown operation is still stored, with num int.MinValue, and
                // GetGds2 throws if it is later read.
                Gds2[wId] = tempObj;


            }
            //エラーハンドリング
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Finishes a rubber-band selection whose button was released outside the window. If the
        /// pointer comes back in tab 4 with the left button up while isAreaSelecting is still true,
        /// the area is closed at BPos, the clamped exit point stored by Window1_MouseLeave.
        /// </summary>
        private void Window1_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            //マウスがキャンバスに入ってきたとき
            if (this.Waku == null)
            {
                return;
            }

            // Width and height are taken from the anchor before the anchor moves to the top-left
            // corner. Anchor (100, 80) with BPos (40, 120) gives a size of 60 by 40 and a new
            // anchor of (40, 80).
            if (TabControl1.SelectedIndex == 4 && isAreaSelecting == true && e.LeftButton == MouseButtonState.Released)
            {       //オートシェイプ編集モードで範囲選択ドラッグ中で
                //マウスが押されていないときは範囲終了
                SelectArea.Width = Math.Abs(BPos.X - SelectAreaSt.X);
                SelectArea.Height = Math.Abs(BPos.Y - SelectAreaSt.Y);
                SelectAreaSt.X = Math.Min(SelectAreaSt.X, BPos.X);
                SelectAreaSt.Y = Math.Min(SelectAreaSt.Y, BPos.Y);
                Canvas.SetLeft(SelectArea, SelectAreaSt.X);
                Canvas.SetTop(SelectArea, SelectAreaSt.Y);

                // A zero-size area is discarded: the rectangle leaves the canvas and the anchor
                // becomes (-1, -1).
                if (SelectArea.Width == 0 || SelectArea.Height == 0)
                {
                    if (Canvas1.Children.IndexOf(SelectArea) >= 0)
                    {
                        Canvas1.Children.Remove(SelectArea);
                    }
                    SelectAreaSt.X = SelectAreaSt.Y = -1;
                }

                isAreaSelecting = false;
                // BPos is reset after use, so a later close through this handler cannot reuse this
                // exit point.
                BPos.X = BPos.Y = 0;
            }

            // Handled stays false in these handlers, so the routed event keeps travelling to other
            // handlers and controls.
            e.Handled = false;
        }

        private void Window1_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            //マウスキャプチャを逸脱する時
            if (this.Waku == null)
            {
                return;
            }

            if (TabControl1.SelectedIndex == 4 && isAreaSelecting == true)
            {
                //背景の方まで出て行ったら一定以上出たら判定をストップさせるために追加
                //マウスキャプチャで動かしていた場合に
                //急激な移動量になることを防止するための処理
                System.Windows.Point p = e.GetPosition(Canvas1);
                // Clamps to 15 pixels beyond each canvas edge. On a canvas 500 wide, leaving at x
                // = -300 stores -15 and leaving at x = 700 stores 515.
                BPos.X = Math.Min(Math.Max(-15, p.X), Canvas1.ActualWidth + 15);
                BPos.Y = Math.Min(Math.Max(-15, p.Y), Canvas1.ActualHeight + 15);
            }

            e.Handled = false;
        }

        /// <summary>
        /// Decides before the menu opens which context menu the canvas carries.
        /// </summary>
        private void Canvas1_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            //キャンバスで右クリックした時
            if (this.Waku == null)
            {
                return;
            }

            if (TabControl1.SelectedIndex == 4)     //オートシェイプ編集モードの時
            {
                System.Windows.Point p = e.GetPosition(Canvas1);
                // The test includes the edges. A click inside the selection in tab 4 gets a
                // freshly built three-item menu on every right click; any other click removes the
                // canvas menu, so nothing opens.
                if (p.X >= SelectAreaSt.X && p.X <= SelectAreaSt.X + SelectArea.Width && p.Y >= SelectAreaSt.Y && p.Y <= SelectAreaSt.Y + SelectArea.Height)
                {        //右クリックした位置が範囲選択した範囲ならメニュー表示

                    MenuItem i1 = new MenuItem();
                    i1.Header = "対象に追加";
                    i1.Name = "MenuItem1";
                    i1.Click += new RoutedEventHandler(ContextMenuItem1_Click);

                    MenuItem i2 = new MenuItem();
                    i2.Header = "対象から削除";
                    i2.Name = "MenuItem2";
                    i2.Click += new RoutedEventHandler(ContextMenuItem2_Click);

                    MenuItem i3 = new MenuItem();
                    i3.Header = "移動量の割合を設定";
                    i3.Name = "MenuItem3";
                    i3.Click += new RoutedEventHandler(ContextMenuItem3_Click);

                    ContextMenu1 = new ContextMenu();
                    ContextMenu1.Items.Add(i1);
                    ContextMenu1.Items.Add(i2);
                    ContextMenu1.Items.Add(i3);
                    Canvas1.ContextMenu = ContextMenu1;

                }
                else
                {        //範囲選択した範囲でなければメニュー消す
                    Canvas1.ContextMenu = null;
                }
            }
            else
            {   //それ以外はメニュー消す
                Canvas1.ContextMenu = null;
            }

        }

        private void Window1_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            //マウスの移動
            if (this.Waku == null)
            {
                return;
            }

            System.Windows.Point p = e.GetPosition(Canvas1);
            
            if (TabControl1.SelectedIndex == 4 && isAreaSelecting == true)
            {
                // During a drag the anchor SelectAreaSt stays fixed, and the rectangle spans from
                // it to the clamped pointer with the smaller coordinate as its left or top, so
                // dragging up or left works too. Anchor (100, 100) with the pointer at (60, 130)
                // gives left 60, top 100 and a size of 40 by 30.
                double wX = Math.Min(Math.Max(-15, p.X), Canvas1.ActualWidth + 15);
                double wY = Math.Min(Math.Max(-15, p.Y), Canvas1.ActualHeight + 15);
                Canvas.SetLeft(SelectArea, Math.Min(SelectAreaSt.X, wX));
                Canvas.SetTop(SelectArea, Math.Min(SelectAreaSt.Y, wY));
                SelectArea.Width = Math.Abs(wX - SelectAreaSt.X);
                SelectArea.Height = Math.Abs(wY - SelectAreaSt.Y);
            }
            e.Handled = false;
        }
        private void Window1_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //キャンバスでのマウスの左ボタンクリック開始
            if (this.Waku == null)
            {
                return;
            }

            System.Windows.Point p = e.GetPosition(Canvas1);
            // Presses more than 15 pixels outside the canvas are ignored, the same margin the drag
            // handlers clamp to.
            if (p.X < -15 || p.Y < -15 || p.X > Canvas1.ActualWidth + 15 || p.Y > Canvas1.ActualHeight + 15)
            {
                e.Handled = false;
                return;
            }

            if (TabControl1.SelectedIndex == 4)     //オートシェイプ編集モードの時
            {
                // Each press in tab 4 starts a new selection of zero size at the press point,
                // replacing any earlier area.
                SelectAreaSt = p;
                isAreaSelecting = true;
                SelectArea.Width = 0;
                SelectArea.Height = 0;
                Canvas.SetLeft(SelectArea, SelectAreaSt.X);
                Canvas.SetTop(SelectArea, SelectAreaSt.Y);

                // The rectangle is added only when it is not already a child, since a WPF element
                // can have only one parent.
                if (Canvas1.Children.IndexOf(SelectArea) < 0)
                {
                    Canvas1.Children.Add(SelectArea);
                }
            }

            e.Handled = false;

        }

        private void Window_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //マウスの左ボタンクリック終了
            if (this.Waku == null)
            {
                return;
            }

            if (Menu1.IsSubmenuOpen || isMenuSelecting)
            {       //右クリックメニューが開いていた場合で左クリックの終了
                //メニューの選択によっては閉じて終了させられるケースがあるため
                //メニューが閉じてから継続させる
                //Ｊキー等を押して閉じてしまった場合は処理が動かないようにする
                e.Handled = false;
                return;
            }

            System.Windows.Point p = e.GetPosition(Canvas1);
            // Completes a left click according to the selected tab. Tab 0 sets margins, tabs 1 and
            // 2 set two sliders from the position, tab 3 sets angle and distance sliders, and tab
            // 4 closes a selection.
            switch (TabControl1.SelectedIndex)
            {
                case 0:     //余白編集モードの時
                    {

                        if (BackgroundImage != null)
                        {
                            return;
                        }

                        // Only clicks within Waku count. The margins are chosen so that the
                        // clicked point becomes the centre of the padded area. With PathPt (100,
                        // 100), no margins and a 200 by 200 Waku, a click at (20, 100) maps to
                        // path x 10. That gives wLM 10, wRM 90 and wMaxW 180, so LeftMergin
                        // becomes 80 and RightMergin 0, spanning -80 to 100 with centre 10.
                        if (p.X >= 0 && p.Y >= 0 && p.X <= Waku.Width && p.Y <= Waku.Height)
                        {

                            //下記は表示範囲四隅の変更に伴う左余白、上余白、右余白、下余白の設定
                            double wPW = PathPt.X + LeftMergin + RightMergin;       //表示幅
                            double wPH = PathPt.Y + TopMergin + BottomMergin;       //表示高さ
                            double wLM = p.X * wPW / Waku.Width - LeftMergin;       //（マウスの左座標の表示上の比率を画像の実寸に換算）-左余白
                            double wTM = p.Y * wPH / Waku.Height - TopMergin;       //（マウスの上座標の表示上の比率を画像の実寸に換算）-上余白
                            double wRM = PathPt.X - wLM;                            //配置する画像の右座標-マウスの左座標
                            double wBM = PathPt.Y - wTM;                            //配置する画像の下座標-マウスの上座標
                            // A click inside the left margin gives a negative wLM and widens that
                            // margin further. Continuing the example, a click at x 0 maps to -80
                            // and LeftMergin becomes 260.
                            double wMaxW = Math.Max(wLM, wRM) * 2;                  //左余白と右余白と画像幅どれが大きいか（大きい方に合わせないといけないため）
                            double wMaxH = Math.Max(wTM, wBM) * 2;                  //上余白と下余白と画像高さどれが大きいか（大きい方に合わせないといけないため）
                            LeftMergin = Math.Max(0, wMaxW / 2 - wLM);              //左余白
                            RightMergin = Math.Max(0, wMaxW / 2 - wRM);             //右余白
                            TopMergin = Math.Max(0, wMaxH / 2 - wTM);               //上余白
                            BottomMergin = Math.Max(0, wMaxH / 2 - wBM);            //下余白

                            //座標が図形の外周を超えていたら表示範囲読み込み時（幅か高さで割り算した時されている値を超えていたら
                            //外周の位置にめり込んでいる座標で補正
                            for (int i = 0; i < Adjs.Count; i++)
                            {
                                Adjs[i].initX = Math.Min(Adjs[i].initX, PathPt.X + RightMergin);
                                Adjs[i].initX = Math.Max(Adjs[i].initX, -1 * LeftMergin);
                                Adjs[i].initY = Math.Min(Adjs[i].initY, PathPt.Y + BottomMergin);
                                Adjs[i].initY = Math.Max(Adjs[i].initY, -1 * TopMergin);

                                // When CheckBoxA3 is checked, only the start positions are pulled
                                // inside the new bounds and the min and max ranges keep their
                                // values.
                                if (CheckBoxA3.IsChecked == false)
                                {
                                    Adjs[i].minX = Math.Min(Adjs[i].minX, PathPt.X + RightMergin);
                                    Adjs[i].maxX = Math.Min(Adjs[i].maxX, PathPt.X + RightMergin);
                                    Adjs[i].minX = Math.Max(Adjs[i].minX, -1 * LeftMergin);
                                    Adjs[i].maxX = Math.Max(Adjs[i].maxX, -1 * LeftMergin);
                                    Adjs[i].minY = Math.Min(Adjs[i].minY, PathPt.Y + BottomMergin);
                                    Adjs[i].maxY = Math.Min(Adjs[i].maxY, PathPt.Y + BottomMergin);
                                    Adjs[i].minY = Math.Max(Adjs[i].minY, -1 * TopMergin);
                                    Adjs[i].maxY = Math.Max(Adjs[i].maxY, -1 * TopMergin);
                                }
                            }

                            for (int i = 0; i < Cxns.Count; i++)
                            {
                                // Connection sites are kept within the same bounds: -LeftMergin to
                                // PathPt.X + RightMergin, and -TopMergin to PathPt.Y +
                                // BottomMergin.
                                Cxns[i].pt.X = Math.Min(Cxns[i].pt.X, PathPt.X + RightMergin);
                                Cxns[i].pt.X = Math.Max(Cxns[i].pt.X, -1 * LeftMergin);
                                Cxns[i].pt.Y = Math.Min(Cxns[i].pt.Y, PathPt.Y + BottomMergin);
                                Cxns[i].pt.Y = Math.Max(Cxns[i].pt.Y, -1 * TopMergin);
                            }

                            //再描画
                            ReDraw();
                        }
                    }
                    break;
                case 1:     //接続位置編集モードの時
                    {
                        if (p.X >= 0 && p.Y >= 0 && p.X <= Waku.Width && p.Y <= Waku.Height)
                        {
                            // The sliders take the position in per mille of Waku: a click at (50,
                            // 25) on a 200 by 100 Waku gives 250 and 250.
                            SliderP1.Value = (p.X / Waku.Width) * 1000;
                            SliderP2.Value = (p.Y / Waku.Height) * 1000;
                        }
                    }
                    break;
                case 2:     //直交座標調整モードの時
                    {
                        if (p.X >= 0 && p.Y >= 0 && p.X <= Waku.Width && p.Y <= Waku.Height)
                        {
                            // Uses the same per-mille mapping as tab 1, feeding SliderA1 and
                            // SliderA4.
                            SliderA1.Value = (p.X / Waku.Width) * 1000;
                            SliderA4.Value = (p.Y / Waku.Height) * 1000;
                        }
                    }
                    break;
                case 3:     //極座標調整モードの時
                    {
                        if (p.X >= 0 && p.Y >= 0 && p.X <= Waku.Width && p.Y <= Waku.Height)
                        {
                            //中心からマウスまでの角度
                            double wA = (180 * Math.Atan2(p.Y - Waku.Height / 2, p.X - Waku.Width / 2) / Math.PI) * 10;
                            // The angle is in tenths of a degree, measured from the positive x
                            // axis with y growing downward, so a click straight below the centre
                            // gives 900. Negative atan2 results are shifted by 3600 into the 0 to
                            // 3600 range.
                            if (wA < 0)
                            {
                                wA += 360 * 10;
                            }
                            SliderB1.Value = wA;

                            //外周から中心までの距離
                            double wBasePoint = Math.Sqrt(Math.Pow(Waku.Width, 2) + Math.Pow(Waku.Height, 2)) / 2;

                            //マウスから中心までの距離
                            double wTargetPoint = Math.Sqrt(Math.Pow(p.X - Waku.Width / 2, 2) + Math.Pow(p.Y - Waku.Height / 2, 2));

                            // The distance is given in per mille of half the Waku diagonal: the
                            // centre gives 0 and any corner gives 1000.
                            SliderB4.Value = 1000 * wTargetPoint / wBasePoint;

                        }
                    }
                    break;
                case 4:     //オートシェイプ編集モードの時
                    {
                        if (isAreaSelecting == true)
                        {       //選択中の場合ドラッグは終了
                            // The area is closed the same way as in Window1_MouseEnter, but at the
                            // clamped release point, and BPos is left unchanged.
                            double wX = Math.Min(Math.Max(-15, p.X), Canvas1.ActualWidth + 15);
                            double wY = Math.Min(Math.Max(-15, p.Y), Canvas1.ActualHeight + 15);

                            SelectArea.Width = Math.Abs(wX - SelectAreaSt.X);
                            SelectArea.Height = Math.Abs(wY - SelectAreaSt.Y);

                            SelectAreaSt.X = Math.Min(SelectAreaSt.X, wX);
                            SelectAreaSt.Y = Math.Min(SelectAreaSt.Y, wY);

                            Canvas.SetLeft(SelectArea, SelectAreaSt.X);
                            Canvas.SetTop(SelectArea, SelectAreaSt.Y);

                            if (SelectArea.Width == 0 || SelectArea.Height == 0)
                            {
                                if (Canvas1.Children.IndexOf(SelectArea) >= 0)
                                {
                                    Canvas1.Children.Remove(SelectArea);
                                }
                                SelectAreaSt.X = SelectAreaSt.Y = -1;
                            }

                            isAreaSelecting = false;

                        }
                    }
                    break;
            }
            e.Handled = false;
        }

        /// <summary>
        /// Maps the selection rectangle from canvas pixels back to shape coordinates by dividing by
        /// Ratio and removing the left and top margins. For example, with Ratio 2 and LeftMergin
        /// 10, a selection from x 100 to 160 covers shape x 40 to 70.
        /// </summary>
        private bool IsWithinArea(Point pos)
        {
            //オートシェイプ編集モードで対象のポイントが範囲内かどうかチェックする処理
            double wSX = SelectAreaSt.X / Ratio - LeftMergin;
            double wSY = SelectAreaSt.Y / Ratio - TopMergin;
            double wEX = (SelectAreaSt.X + SelectArea.Width) / Ratio - LeftMergin;
            double wEY = (SelectAreaSt.Y + SelectArea.Height) / Ratio - TopMergin;

            // Both bounds are inclusive, so a point lying on the rectangle's edge counts as
            // inside.
            if (pos.X >= wSX && pos.X <= wEX && pos.Y >= wSY && pos.Y <= wEY)
            {
                return true;
            }

            return false;

        }
    }
}
