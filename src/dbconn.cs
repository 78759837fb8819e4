/*
 * Holds shared static settings: install paths, default line and tray names, imperial-to-metric
 * factors, the current line and text style strings, scale codes, and a fixed array of DataSets.
 * All fields are public, mutable and shared by every caller.
 */
using System.Data;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Geometry;


namespace dradalix
{
    class dbconn
    {
        /// <summary>
        /// ConnStr_ is ignored, since all members are static.
        /// </summary>
        public dbconn(string ConnStr_)
        {
        }

        public static string ExePathOri = "C:\\dradalix\\BinA\\";
        public static string UpdateExePath = "C:\\dradalix\\";
        public static bool Authok = false;

        /// <summary>
        /// Ends with a backslash because callers append file names directly, e.g. ExePath +
        /// "loadcuix.txt".
        /// </summary>
        public static string ExePath = "C:\\dradalix\\BinA\\";

        public static string defLine = "1.천정매입배관배선";
        public static string defTray = "1.트레이";

        /// <summary>
        /// 1 ft is exactly 304.8 mm, and ft2inM2 is 0.3048² = 0.09290304 m². The cubic factor is
        /// rounded.
        /// </summary>
        public static double ftinMM = 304.8;
        public static double ft2inM2 = 0.09290304;
        public static double ft3inM3 = 0.028317;
        public static string LINELAYER = "";
        public static string LINETYPE = "";

        public static string LINEWEIGHT = "";
        public static string LINECOLOR = "";
        public static string LINEATTS = "";
        public static string LINEETC = "";
        public static string LINECODE = "";

        public static string LINEDESC11 = "";
        public static string LINEDESC22 = "";

        public static string TRAY = "";

        public static string TEXTSTYLE = "";
        public static string TEXTLAYER = "";
        public static string TEXTHEIGHT = "";
        public static string TEXTCOLOR = "";
        public static string TEXTATTS = "";

        public static string SCALE1 = "1";
        public static string SCALE2 = "1";
        public static string SCALE3 = "1";
        public static string BCODE = "1";
        public static string BJONG = "1";

        public static string COMP_CD = "";

        /// <summary>
        /// Fifty slots, each null until code assigns a DataSet.
        /// </summary>
        public static System.Data.DataSet[] ADS = new System.Data.DataSet[50];
    }
}
