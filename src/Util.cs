using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace dradalix
{
    class Util
    {
        //라이선스 파일 복호화 키
        private const string deskey = "dradalix";

        public static void InfoMsg(string title, string msg)
        {
            MessageBox.Show(msg, title);
        }

        /// <summary>
        /// Waits ms milliseconds while Windows Forms keeps handling events.
        /// </summary>
        public static void DelaySystem(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// The key's value in that section of the INI file, or def when the file, section or key is missing.
        /// </summary>
        public static string read_ini(string section, string key, string def, int size, string path)
        {
            if (!File.Exists(path))
                return def;

            bool insection = false;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("["))
                {
                    insection = line.Trim('[', ']').Trim().Equals(section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (insection && eq > 0 && line.Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(eq + 1).Trim();
            }
            return def;
        }

        public static string read_txt(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        /// <summary>
        /// 라이선스 내용 복호화; 복호화할 수 없으면 "".
        /// </summary>
        public static string de(string text)
        {
            return new DESDll().ende("de", deskey, text);
        }

        /// <summary>
        /// Whole days from date b to date a, both "yyyy-MM-dd".
        /// </summary>
        public static int getday_remain(string a, string b)
        {
            return (DateTime.ParseExact(a.Trim(), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)
                - DateTime.ParseExact(b.Trim(), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)).Days;
        }

        public static int ConSpaceZero(string str)
        {
            return string.IsNullOrWhiteSpace(str) ? 0 : Convert.ToInt32(str.Trim());
        }

        public static void CreateDir_busi_single(string folder, string sub)
        {
            if (!Directory.Exists(folder + sub))
                Directory.CreateDirectory(folder + sub);
        }

        public static string PaddingLeftByZero(string str, int len)
        {
            return str.PadLeft(len, '0');
        }

        public static double RadianToDegree(double angle)
        {
            return angle * 180.0 / Math.PI;
        }

        public static double DegreeToRadian(double angle)
        {
            return angle * Math.PI / 180.0;
        }

        /// <summary>
        /// 도면에서 읽은 텍스트를 파일명으로 쓸 수 있게: 앞뒤 공백과 Windows 파일명에 쓸 수 없는 문자를 뺍니다.
        /// </summary>
        public static string replace_sr(string str)
        {
            return new string(str.Where(c => !char.IsControl(c) && "\\/:*?\"<>|".IndexOf(c) < 0).ToArray()).Trim();
        }

        /// <summary>
        /// Defines the drawing file as a block of that name in the active drawing, inserts it at pt and gives the
        /// inserted reference's X extent in width.
        /// </summary>
        public static void InsertBlock6(Point3d pt, string dwgPath, string blockName, double rotation, ref double width, double elevation, string scaleX, string scaleY, string layer)
        {
            Database db = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
            using (Database source = new Database(false, true))
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                source.ReadDwgFile(dwgPath, FileOpenMode.OpenForReadAndAllShare, false, null);
                BlockTableRecord space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                BlockReference br = new BlockReference(new Point3d(pt.X, pt.Y, elevation), db.Insert(blockName, source, true));
                br.ScaleFactors = new Scale3d(Convert.ToDouble(scaleX), Convert.ToDouble(scaleY), 1);
                br.Rotation = DegreeToRadian(rotation);
                space.AppendEntity(br);
                tr.AddNewlyCreatedDBObject(br, true);
                if (layer.Length > 0)
                    br.Layer = layer;
                width = br.Bounds.HasValue ? br.Bounds.Value.MaxPoint.X - br.Bounds.Value.MinPoint.X : 0;
                tr.Commit();
            }
        }
    }

    class UtilP
    {
        /// <summary>
        /// The lower-left and upper-right corners of the box a..b, with z = 0.
        /// </summary>
        public static void Convert_MinMax(Point3d a, Point3d b, int dim, ref Point3d min, ref Point3d max)
        {
            min = new Point3d(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), 0);
            max = new Point3d(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), 0);
        }

        public static void InfoMsg(string title, string msg) => Util.InfoMsg(title, msg);

        public static void DelaySystem(int ms) => Util.DelaySystem(ms);
    }

    class UtilWF
    {
        public static void Add_Text2(string path, string text)
        {
            File.WriteAllText(path, text);
        }

        public static string Get_ReadText(string path) => Util.read_txt(path);
    }
}
