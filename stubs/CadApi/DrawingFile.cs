// The CAD host stand-in's own drawing file format: plain text, one record a line (see the README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.GraphicsInterface;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    static class DrawingFile
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static void Read(Database db, string path)
        {
            BlockTableRecord target = db.ModelSpaceRecord;
            int n = 0;
            foreach (string raw in File.ReadAllLines(path))
            {
                n++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string kind = line.Split(' ')[0].ToUpperInvariant();
                Dictionary<string, string> f = Fields(line.Substring(kind.Length), path, n);
                string Get(string key, string def) => f.TryGetValue(key, out string v) ? v : def;
                double Num(string key, double def) => f.ContainsKey(key) ? double.Parse(f[key], Inv) : def;
                Point3d At(string key) => Pt(Get(key, "0,0"));

                Entity e = null;
                switch (kind)
                {
                    case "LAYER":
                        var layer = (LayerTableRecord)db.layers.Find(Get("name", "0")) ?? new LayerTableRecord { Name = Get("name", "0") };
                        layer.colorIndex = (int)Num("color", 7);
                        if (layer.db == null) db.layers.Add(layer);
                        break;
                    case "STYLE":
                        var style = (TextStyleTableRecord)db.styles.Find(Get("name", "Standard")) ?? new TextStyleTableRecord { Name = Get("name", "Standard") };
                        style.Font = new FontDescriptor(Get("font", "Arial"), Get("bold", "0") == "1", Get("italic", "0") == "1", (int)Num("charset", 0), (int)Num("pitch", 0));
                        if (style.db == null) db.styles.Add(style);
                        break;
                    case "BLOCK":
                        target = Block(db, Get("name", ""));
                        target.Origin = At("base");
                        target.PathName = Get("xref", "");
                        break;
                    case "END":
                        target = db.ModelSpaceRecord;
                        break;
                    case "LWPOLYLINE":
                        e = new Polyline { Closed = Get("closed", "0") == "1", vertices = Get("pts", "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(Pt).ToList() };
                        break;
                    case "TEXT":
                        e = new DBText { Position = At("at"), Height = Num("h", 2.5), Rotation = Num("rot", 0) * Math.PI / 180, TextString = Get("text", ""), TextStyleId = Style(db, Get("style", "Standard")) };
                        break;
                    case "MTEXT":
                        e = new MText { Location = At("at"), TextHeight = Num("h", 2.5), Width = Num("width", 0), Rotation = Num("rot", 0) * Math.PI / 180, Contents = Get("text", ""), TextStyleId = Style(db, Get("style", "Standard")) };
                        break;
                    case "CIRCLE":
                        e = new Circle { Center = At("at"), Radius = Num("r", 1) };
                        break;
                    case "INSERT":
                        string[] sc = Get("scale", "1,1,1").Split(',');
                        e = new BlockReference(At("at"), Block(db, Get("block", "")).ObjectId)
                        {
                            Rotation = Num("rot", 0) * Math.PI / 180,
                            ScaleFactors = new Scale3d(double.Parse(sc[0], Inv), double.Parse(sc[1 % sc.Length], Inv), double.Parse(sc[sc.Length - 1], Inv))
                        };
                        break;
                    default:
                        throw new InvalidDataException(path + ":" + n + ": unknown record " + kind);
                }
                if (e == null) continue;
                string layerName = Get("layer", "0");
                if (!db.layers.Has(layerName)) db.layers.Add(new LayerTableRecord { Name = layerName });
                e.Layer = layerName;
                e.ColorIndex = (int)Num("color", 256);
                e.LineWeight = (LineWeight)(int)Num("lw", -1);
                e.Visible = Get("visible", "1") == "1";
                target.AppendEntity(e);
            }
        }

        internal static void Write(Database db, string path)
        {
            var sb = new StringBuilder("# drawing of the CAD host stand-in\n");
            foreach (LayerTableRecord l in db.layers.Select(id => id.obj))
                sb.Append("LAYER name=" + Q(l.Name) + " color=" + l.colorIndex + "\n");
            foreach (TextStyleTableRecord s in db.styles.Select(id => id.obj))
                sb.Append("STYLE name=" + Q(s.Name) + " font=" + Q(s.Font.TypeFace) + " bold=" + (s.Font.Bold ? 1 : 0) + " italic=" + (s.Font.Italic ? 1 : 0)
                    + " charset=" + s.Font.CharacterSet + " pitch=" + s.Font.PitchAndFamily + "\n");
            foreach (BlockTableRecord b in db.blocks.Select(id => id.obj))
            {
                if (b.Name == BlockTableRecord.ModelSpace) continue;
                sb.Append("BLOCK name=" + Q(b.Name) + " base=" + P(b.Origin) + (b.IsFromExternalReference ? " xref=" + Q(b.PathName) : "") + "\n");
                foreach (Entity e in b.Entities) sb.Append(Record(e) + "\n");
                sb.Append("END\n");
            }
            foreach (Entity e in db.ModelSpaceRecord.Entities) sb.Append(Record(e) + "\n");
            File.WriteAllText(path, sb.ToString());
        }

        static string Record(Entity e)
        {
            string common = " layer=" + Q(e.Layer) + " color=" + e.ColorIndex + " lw=" + (int)e.LineWeight + (e.Visible ? "" : " visible=0");
            switch (e)
            {
                case Polyline p:
                    return "LWPOLYLINE" + common + " closed=" + (p.Closed ? 1 : 0) + " pts=" + string.Join(";", p.vertices.Select(P));
                case DBText t:
                    return "TEXT" + common + " at=" + P(t.Position) + " h=" + N(t.Height) + " rot=" + Deg(t.Rotation) + " style=" + Q(StyleName(t.TextStyleId)) + " text=" + Q(t.TextString);
                case MText m:
                    return "MTEXT" + common + " at=" + P(m.Location) + " h=" + N(m.TextHeight) + " width=" + N(m.Width) + " rot=" + Deg(m.Rotation) + " style=" + Q(StyleName(m.TextStyleId)) + " text=" + Q(m.Contents);
                case Circle c:
                    return "CIRCLE" + common + " at=" + P(c.Center) + " r=" + N(c.Radius);
                case BlockReference r:
                    return "INSERT" + common + " block=" + Q(r.Name) + " at=" + P(r.Position) + " scale=" + N(r.ScaleFactors.X) + "," + N(r.ScaleFactors.Y) + "," + N(r.ScaleFactors.Z) + " rot=" + Deg(r.Rotation);
            }
            throw new NotSupportedException(e.GetType().Name);
        }

        static BlockTableRecord Block(Database db, string name)
        {
            var b = (BlockTableRecord)db.blocks.Find(name);
            if (b == null) db.blocks.Add(b = new BlockTableRecord { Name = name });
            return b;
        }

        static ObjectId Style(Database db, string name)
        {
            if (!db.styles.Has(name)) db.styles.Add(new TextStyleTableRecord { Name = name });
            return db.styles[name];
        }

        static string StyleName(ObjectId id) => id.IsNull ? "Standard" : ((TextStyleTableRecord)id.obj).Name;

        /// <summary>key=value pairs; a value in double quotes may hold spaces, and "" stands for a quote.</summary>
        static Dictionary<string, string> Fields(string s, string path, int n)
        {
            var f = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int i = 0;
            while (true)
            {
                while (i < s.Length && s[i] == ' ') i++;
                if (i >= s.Length) return f;
                int eq = s.IndexOf('=', i);
                if (eq < 0) throw new InvalidDataException(path + ":" + n + ": expected key=value");
                string key = s.Substring(i, eq - i);
                var v = new StringBuilder();
                i = eq + 1;
                if (i < s.Length && s[i] == '"')
                {
                    for (i++; i < s.Length; i++)
                    {
                        if (s[i] != '"') v.Append(s[i]);
                        else if (i + 1 < s.Length && s[i + 1] == '"') v.Append(s[i++]);
                        else { i++; break; }
                    }
                }
                else
                    while (i < s.Length && s[i] != ' ') v.Append(s[i++]);
                f[key] = v.ToString();
            }
        }

        static Point3d Pt(string s)
        {
            double[] v = s.Split(',').Select(x => double.Parse(x, Inv)).ToArray();
            return new Point3d(v[0], v[1], v.Length > 2 ? v[2] : 0);
        }

        static string N(double v) => Math.Round(v, 6) == 0 ? "0" : v.ToString("0.######", Inv);
        static string Deg(double radians) => N(radians * 180 / Math.PI);
        static string P(Point3d p) => N(p.X) + "," + N(p.Y) + (p.Z == 0 ? "" : "," + N(p.Z));
        static string Q(string s) => s.Length > 0 && s.IndexOfAny(new[] { ' ', '"' }) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
    }
}
