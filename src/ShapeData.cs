using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace OfficeShapeTool
{
    /// <summary>
    /// スライダー変換
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class SliderAngleConverter : IValueConverter
    {
        /// <summary>
        /// 度で変換
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The slider works in tenths of a degree, so the value is divided by 10 and shown with
            // one decimal place. For example, 455 shows as "45.5", 5 as "0.5" and 4567 as "456.7".
            // Extra digits are rounded, so 4.56 shows as "0.5". The value must arrive as a boxed
            // double, because any other boxed type makes the cast throw InvalidCastException.
            return string.Format("{0:##0.0}", (double)value / 10.0);
        }
        
        /// <summary>
        /// 文字列で変換
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double dRet;
            // A failed parse does not throw. Null or empty text, or text that is not a number in
            // the current culture, goes to the branch below.
            bool bRet = double.TryParse((string)value, out dRet);
            // Text that cannot be read yields 0.
            if (bRet == false)
                return 0.0;

            // This is the inverse of Convert: "45.5" gives 455. More decimals are kept here than
            // Convert shows, so "45.55" gives 455.5 but displays again as "45.5".
            return dRet * 10;
        }
    }

    /// <summary>
    /// 図形情報保持クラス
    /// </summary>
    public class SpObj
    {
        /// <summary>
        /// 図形ID：ソース図形ごと
        /// </summary>
        public int id;
        /// <summary>
        /// 座標情報：ソース図形ごと
        /// </summary>
        public List<SpPoints> spt = new List<SpPoints>();
    }

    /// <summary>
    /// 座標情報保持クラス
    /// </summary>
    public class SpPoints
    {
        /// <summary>
        /// 親ID
        /// </summary>
        public int parentId;

        /// <summary>
        /// 図形のタイプ
        /// </summary>
        public Type type;

        /// <summary>
        /// 調整点のタイプ
        /// </summary>
        public AdjType[] adjType = new AdjType[4];

        /// <summary>
        /// 座標
        /// </summary>
        public Point[] pt = new Point[4];

        /// <summary>
        /// 調整点Xの参照ID
        /// </summary>
        public int[] ahIdX = new int[4];

        /// <summary>
        /// 調整点Yの参照ID
        /// </summary>
        public int[] ahIdY = new int[4];

        /// <summary>
        /// 最大値Xの分子
        /// </summary>
        public int[] numeX = new int[4];

        /// <summary>
        /// 最大値Xの分母
        /// </summary>
        public int[] denomX = new int[4];

        /// <summary>
        /// 最大値Yの分子
        /// </summary>
        public int[] numeY = new int[4];

        /// <summary>
        /// 最大値Yの分母
        /// </summary>
        public int[] denomY = new int[4];
    }

    /// <summary>
    /// 図形コネクタ情報保持クラス
    /// </summary>
    public class SpGds
    {
        /// <summary>
        /// ID
        /// </summary>
        public int id;
        /// <summary>
        /// モード：x、y または d
        /// </summary>
        public char mode;
        /// <summary>
        /// 現在の値
        /// </summary>
        public double nowPos;
        /// <summary>
        /// 最大値
        /// </summary>
        public double maxPos;
    }

    /// <summary>
    /// 図形コネクタ情報保持クラス
    /// </summary>
    public class SpGds2
    {
        /// <summary>
        /// ID
        /// </summary>
        public int id;
        /// <summary>
        /// モード：x、y または d
        /// </summary>
        public char mode;
        /// <summary>
        /// 数式
        /// </summary>
        public string calcType;
        /// <summary>
        /// 値１
        /// </summary>
        public string val1;
        /// <summary>
        /// 値２
        /// </summary>
        public string val2;
        /// <summary>
        /// 値３
        /// </summary>
        public string val3;
        /// <summary>
        /// calcType 番目
        /// </summary>
        public int num;
    }

    /// <summary>
    /// 図形コネクタ情報保持クラス
    /// </summary>
    public class SpCxns
    {
        /// <summary>
        /// 調整点のタイプ
        /// </summary>
        public AdjType adjType;
        /// <summary>
        /// 図形のID
        /// </summary>
        public int id;
        /// <summary>
        /// 角度
        /// </summary>
        public long ang;
        /// <summary>
        /// 座標
        /// </summary>
        public Point pt;
        /// <summary>
        /// 調整点Xの参照ID
        /// </summary>
        public int ahIdX;
        /// <summary>
        /// 調整点Yの参照ID
        /// </summary>
        public int ahIdY;
        /// <summary>
        /// 最大値Xの分子
        /// </summary>
        public int numeX;
        /// <summary>
        /// 最大値Xの分母
        /// </summary>
        public int denomX;
        /// <summary>
        /// 最大値Yの分子
        /// </summary>
        public int numeY;
        /// <summary>
        /// 最大値Yの分母
        /// </summary>
        public int denomY;
    }

    /// <summary>
    /// 図形コネクタ情報保持クラス
    /// </summary>
    public class SpAdjs
    {
        /// <summary>
        /// ガイドのID
        /// </summary>
        public int id;
        /// <summary>
        /// 調整点のタイプ
        /// </summary>
        public AdjType adjType;
        /// <summary>
        /// 初期値Ｘ
        /// </summary>
        public double initX;
        /// <summary>
        /// 初期値Ｙ
        /// </summary>
        public double initY;
        /// <summary>
        /// ライン・ベジェ曲線の制限値Ｘｍｉｎ
        /// </summary>
        public double minX;
        /// <summary>
        /// ライン・ベジェ曲線の制限値Ｘｍａｘ
        /// </summary>
        public double maxX;
        /// <summary>
        /// ライン・ベジェ曲線の制限値Ｙｍｉｎ
        /// </summary>
        public double minY;
        /// <summary>
        /// ライン・ベジェ曲線の制限値Ｙｍａｘ
        /// </summary>
        public double maxY;
    }
}
