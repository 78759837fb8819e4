// Stand-in for the CAD program's entities: outline, bounds, transform and explode worked out from their data.
using System;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    /// <summary>
    /// Gives entities just enough geometry for selection and placement. Each subclass describes its
    /// outline as point chains, from which Bounds and DistanceTo follow. TransformBy turns a matrix
    /// into a new position, rotation and one scale through Turn. A block reference has no geometry
    /// of its own: its outline and bounds come from exploding the block's entities through
    /// BlockTransform each time they are asked for.
    /// </summary>
    public abstract class Entity : DBObject
    {
        string layer = "0";

        public string Layer
        {
            get => layer;
            set
            {
                if (db != null && !db.layers.Has(value)) throw new Runtime.Exception("eKeyNotFound");
                layer = value;
            }
        }
        public int ColorIndex { get; set; } = 256;
        public LineWeight LineWeight { get; set; } = LineWeight.ByLayer;
        public bool Visible { get; set; } = true;

        /// <summary>The outline as chains of points.</summary>
        internal abstract IEnumerable<Point3d[]> Outline();

        public virtual Extents3d? Bounds
        {
            get
            {
                var pts = Outline().SelectMany(c => c).ToList();
                return pts.Count == 0 ? (Extents3d?)null : Extents3d.Of(pts);
            }
        }

        public abstract void TransformBy(Matrix3d transform);

        public virtual void Explode(DBObjectCollection entitySet)
        {
            throw new Runtime.Exception("eNotApplicable");
        }

        /// <summary>
        /// Colour and line weight are always reset to ByLayer and text always gets the Standard
        /// style, whereas the CAD program takes these from the drawing's current settings.
        /// </summary>
        public void SetDatabaseDefaults()
        {
            Database d = db ?? ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
            layer = d.clayer;
            ColorIndex = 256;
            LineWeight = LineWeight.ByLayer;
            if (this is DBText t) t.TextStyleId = d.styles["Standard"];
            if (this is MText m) m.TextStyleId = d.styles["Standard"];
        }

        internal Entity Clone()
        {
            var c = (Entity)Copy();
            c.db = null;
            return c;
        }

        /// <summary>Distance from p to the nearest point of the outline.</summary>
        internal double DistanceTo(Point3d p)
        {
            double best = double.MaxValue;
            foreach (Point3d[] chain in Outline())
                for (int i = 0; i < chain.Length; i++)
                {
                    Point3d a = chain[i], b = chain[Math.Min(i + 1, chain.Length - 1)];
                    double dx = b.X - a.X, dy = b.Y - a.Y, len = dx * dx + dy * dy;
                    double t = len == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len));
                    best = Math.Min(best, Math.Sqrt(Math.Pow(a.X + t * dx - p.X, 2) + Math.Pow(a.Y + t * dy - p.Y, 2)));
                }
            return best;
        }

        /// <summary>The angle and scale that the transform gives a direction at angle rotation.</summary>
        internal static void Turn(Matrix3d m, double rotation, out double newRotation, out double scale)
        {
            Vector3d v = new Vector3d(Math.Cos(rotation), Math.Sin(rotation), 0).TransformBy(m);
            newRotation = Math.Atan2(v.Y, v.X);
            if (newRotation < 0) newRotation += 2 * Math.PI;
            scale = v.Length;
        }

        /// <summary>The corners of a box of that size at p, turned by rotation about p.</summary>
        internal static Point3d[] Box(Point3d p, double rotation, double x0, double y0, double x1, double y1)
        {
            Matrix3d m = Matrix3d.Rotation(rotation, Vector3d.ZAxis, p);
            return new[] { new Point3d(p.X + x0, p.Y + y0, p.Z), new Point3d(p.X + x1, p.Y + y0, p.Z), new Point3d(p.X + x1, p.Y + y1, p.Z),
                new Point3d(p.X + x0, p.Y + y1, p.Z), new Point3d(p.X + x0, p.Y + y0, p.Z) }.Select(q => q.TransformBy(m)).ToArray();
        }

        /// <summary>Text width in the stand-in: each character is 0.7 of the height wide.</summary>
        internal static double TextWidth(string s, double height) => Math.Max(1, s.Length) * height * 0.7;
    }

    public class Polyline : Entity
    {
        internal List<Point3d> vertices = new List<Point3d>();
        internal override void CopyLists() { vertices = new List<Point3d>(vertices); }
        internal override string DxfName => "LWPOLYLINE";

        internal bool Closed { get; set; }

        public double Length => Outline().Sum(c => c.Zip(c.Skip(1), (a, b) => a.DistanceTo(b)).Sum());

        internal override IEnumerable<Point3d[]> Outline()
        {
            yield return (Closed && vertices.Count > 2 ? vertices.Concat(vertices.Take(1)) : vertices).ToArray();
        }

        public override void TransformBy(Matrix3d transform)
        {
            vertices = vertices.Select(v => v.TransformBy(transform)).ToList();
        }
    }

    public class Circle : Entity
    {
        public Point3d Center { get; set; }
        public double Radius { get; set; }

        internal override IEnumerable<Point3d[]> Outline()
        {
            yield return Enumerable.Range(0, 65).Select(i => new Point3d(Center.X + Radius * Math.Cos(i * Math.PI / 32), Center.Y + Radius * Math.Sin(i * Math.PI / 32), Center.Z)).ToArray();
        }

        public override Extents3d? Bounds =>
            new Extents3d(new Point3d(Center.X - Radius, Center.Y - Radius, Center.Z), new Point3d(Center.X + Radius, Center.Y + Radius, Center.Z));

        public override void TransformBy(Matrix3d transform)
        {
            Turn(transform, 0, out _, out double scale);
            Center = Center.TransformBy(transform);
            Radius *= scale;
        }
    }

    public class DBText : Entity
    {
        internal override string DxfName => "TEXT";
        public Point3d Position { get; set; }
        public double Height { get; set; } = 2.5;
        public double Rotation { get; set; }
        public string TextString { get; set; } = "";
        public ObjectId TextStyleId { get; set; }

        internal override IEnumerable<Point3d[]> Outline()
        {
            yield return Box(Position, Rotation, 0, 0, TextWidth(TextString, Height), Height);
        }

        public override void TransformBy(Matrix3d transform)
        {
            Turn(transform, Rotation, out double r, out double scale);
            Position = Position.TransformBy(transform);
            Rotation = r;
            Height *= scale;
        }
    }

    public class MText : Entity
    {
        internal override string DxfName => "MTEXT";
        /// <summary>The top-left corner.</summary>
        public Point3d Location { get; set; }
        public double TextHeight { get; set; } = 2.5;
        public double Width { get; set; }
        public double Rotation { get; set; }
        /// <summary>The text with its format codes; \P breaks a line.</summary>
        public string Contents { get; set; } = "";
        public ObjectId TextStyleId { get; set; }
        public string Text => string.Join("\r\n", Lines);

        string[] Lines => Contents.Split(new[] { "\\P" }, StringSplitOptions.None);
        double Spacing => TextHeight * 5 / 3;

        internal override IEnumerable<Point3d[]> Outline()
        {
            double w = Math.Max(Width, Lines.Max(l => TextWidth(l, TextHeight)));
            yield return Box(Location, Rotation, 0, -TextHeight - (Lines.Length - 1) * Spacing, w, 0);
        }

        public override void TransformBy(Matrix3d transform)
        {
            Turn(transform, Rotation, out double r, out double scale);
            Location = Location.TransformBy(transform);
            Rotation = r;
            TextHeight *= scale;
            Width *= scale;
        }

        /// <summary>One TEXT a line, on the line's base line.</summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            Matrix3d turn = Matrix3d.Rotation(Rotation, Vector3d.ZAxis, Location);
            string[] lines = Lines;
            for (int i = 0; i < lines.Length; i++)
                entitySet.Add(new DBText
                {
                    Layer = Layer, ColorIndex = ColorIndex, LineWeight = LineWeight, TextStyleId = TextStyleId, Height = TextHeight, Rotation = Rotation, TextString = lines[i],
                    Position = new Point3d(Location.X, Location.Y - TextHeight - i * Spacing, Location.Z).TransformBy(turn)
                });
        }
    }

    public class BlockReference : Entity
    {
        internal override string DxfName => "INSERT";

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            BlockTableRecord = blockTableRecord;
        }

        public Point3d Position { get; set; }
        public double Rotation { get; set; }
        public Scale3d ScaleFactors { get; set; } = new Scale3d(1, 1, 1);
        public ObjectId BlockTableRecord { get; set; }
        public string Name => ((BlockTableRecord)BlockTableRecord.obj).Name;

        public Matrix3d BlockTransform
        {
            get
            {
                var btr = (BlockTableRecord)BlockTableRecord.obj;
                return Matrix3d.Displacement(Position - Point3d.Origin) * Matrix3d.Rotation(Rotation, Vector3d.ZAxis, Point3d.Origin)
                    * Matrix3d.Scaling(ScaleFactors.X, ScaleFactors.Y, ScaleFactors.Z) * Matrix3d.Displacement(Point3d.Origin - btr.Origin);
            }
        }

        IEnumerable<Entity> Parts()
        {
            var parts = new DBObjectCollection();
            Explode(parts);
            return parts.Cast<Entity>();
        }

        internal override IEnumerable<Point3d[]> Outline() => Parts().SelectMany(p => p.Outline());

        public override Extents3d? Bounds
        {
            get
            {
                Extents3d? e = null;
                foreach (Entity p in Parts())
                {
                    Extents3d? b = p.Bounds;
                    if (b == null) continue;
                    Extents3d x = e ?? b.Value;
                    x.AddExtents(b.Value);
                    e = x;
                }
                return e;
            }
        }

        /// <summary>
        /// Only the length of the transformed X direction is kept and applied to all three factors,
        /// so a mirror or uneven scale in the matrix is lost. The CAD program derives the
        /// reference's factors from the whole matrix.
        /// </summary>
        public override void TransformBy(Matrix3d transform)
        {
            Turn(transform, Rotation, out double r, out double scale);
            Position = Position.TransformBy(transform);
            Rotation = r;
            ScaleFactors = new Scale3d(ScaleFactors.X * scale, ScaleFactors.Y * scale, ScaleFactors.Z * scale);
        }

        /// <summary>Copies of the block's entities, placed as this reference shows them.</summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            Matrix3d m = BlockTransform;
            foreach (Entity e in ((BlockTableRecord)BlockTableRecord.obj).Entities)
            {
                Entity c = e.Clone();
                c.TransformBy(m);
                entitySet.Add(c);
            }
        }
    }
}
