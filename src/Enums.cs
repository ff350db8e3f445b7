using System;

namespace OfficeShapeTool
{
    /// <summary>
    /// 調整点のタイプ
    /// ※列挙型のためTypeXを0とする
    /// </summary>
    public enum AdjType
    {
        /// <summary>
        /// 横幅
        /// </summary>
        TypeX,
        /// <summary>
        /// 高さ
        /// </summary>
        TypeY,
        /// <summary>
        /// 横幅・高さ
        /// </summary>
        TypeXY,
        /// <summary>
        /// 角度
        /// </summary>
        TypeA,
        /// <summary>
        /// 半径
        /// </summary>
        TypeR,
        /// <summary>
        /// 角度・半径
        /// </summary>
        TypeAR,
        /// <summary>
        /// その他
        /// </summary>
        TypeOther
    };

    /// <summary>
    /// 図形のタイプ
    /// </summary>
    public enum Type
    {
        /// <summary>
        /// その他
        /// </summary>
        TypeOther,
        /// <summary>
        /// 図形のタイプ　xfrm以外の調整点なしのみ
        /// </summary>
        TypeCxn,
        /// <summary>
        /// 図形のタイプ　moveToのみ
        /// </summary>
        TypeMove,
        /// <summary>
        /// 図形のタイプ　lineToのみ
        /// </summary>
        TypeLine,
        /// <summary>
        /// 図形のタイプ　bezTo2,3
        /// </summary>
        TypeBezier,
        /// <summary>
        /// 図形のタイプ　closePathのみ
        /// </summary>
        TypeClose
    };
}
