// Stand-in for the CAD program's editor: prompts read one line of standard input; selections are worked out from the entities.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.EditorInput
{
    /// <summary>
    /// Imitates the editor on the console: every prompt prints its message and reads one line of
    /// points, and the count of points given picks the outcome. Picks and windows are worked out
    /// from model-space entity outlines and bounding boxes, not from a screen.
    /// </summary>
    public enum PromptStatus { None, OK, Cancel, Error }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }
        public string Message { get; set; }
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
    }

    public class PromptCornerOptions : PromptPointOptions
    {
        public PromptCornerOptions(string message, Point3d basePoint) : base(message) { BasePoint = basePoint; }
        public Point3d BasePoint { get; set; }
    }

    public class PromptEntityOptions : PromptOptions
    {
        internal readonly List<Type> allowed = new List<Type>();
        public PromptEntityOptions(string message) : base(message) { }
        /// <summary>
        /// exactMatch is ignored, so a subclass of an allowed type is accepted as well, whereas the
        /// CAD program with exactMatch true accepts only that exact class.
        /// </summary>
        public void AddAllowedClass(Type type, bool exactMatch) { allowed.Add(type); }
        public void RemoveAllowedClass(Type type) { allowed.Remove(type); }
        public void SetRejectMessage(string message) { RejectMessage = message; }
        internal string RejectMessage = "";
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; } = "\nSelect objects: ";
        public bool AllowDuplicates { get; set; }
        public bool AllowSubSelections { get; set; }
        public bool RejectObjectsFromNonCurrentSpace { get; set; }
        public bool RejectObjectsOnLockedLayers { get; set; }
    }

    public class PromptPointResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public Point3d Value { get; }
    }

    public class PromptEntityResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId id) { Status = status; ObjectId = id; }
        public PromptStatus Status { get; }
        public ObjectId ObjectId { get; }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(IEnumerable<Entity> found)
        {
            var ids = found.Select(e => e.ObjectId).ToArray();
            Status = ids.Length > 0 ? PromptStatus.OK : PromptStatus.Error;
            Value = ids.Length > 0 ? new SelectionSet(ids) : null;
        }
        internal PromptSelectionResult(PromptStatus status) { Status = status; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId id) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    public class SelectionSet : IEnumerable<SelectedObject>
    {
        readonly ObjectId[] ids;
        internal SelectionSet(ObjectId[] ids) { this.ids = ids; }
        public int Count => ids.Length;
        public ObjectId[] GetObjectIds() => (ObjectId[])ids.Clone();
        public IEnumerator<SelectedObject> GetEnumerator() => ids.Select(id => new SelectedObject(id)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Start (comma-separated type names), LayerName and BlockName, all of which must match.</summary>
    public class SelectionFilter
    {
        readonly TypedValue[] values;
        public SelectionFilter(TypedValue[] value) { values = value; }

        internal bool Matches(Entity e) => values.All(v =>
        {
            string s = Convert.ToString(v.Value);
            switch ((DxfCode)v.TypeCode)
            {
                case DxfCode.Start: return s.Split(',').Any(t => string.Equals(t.Trim(), e.DxfName, StringComparison.OrdinalIgnoreCase));
                case DxfCode.LayerName: return string.Equals(e.Layer, s, StringComparison.OrdinalIgnoreCase);
                case DxfCode.BlockName: return e is BlockReference br && string.Equals(br.Name, s, StringComparison.OrdinalIgnoreCase);
            }
            // Any other group code, including the conditional operators the CAD program
            // understands, is ignored here and matches every entity.
            return true;
        });
    }

    public class Editor
    {
        /// <summary>How far from an entity's outline a picked point may be.</summary>
        const double PickBox = 5;
        readonly Document document;
        ViewTableRecord view = new ViewTableRecord { Width = 1000, Height = 1000 };

        internal Editor(Document doc) { document = doc; }

        public void WriteMessage(string message) { Console.Write(message); }

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            Point3d[] pts = Read(options.Message);
            if (pts == null || pts.Length != 1) return new PromptPointResult(pts == null && options.AllowNone ? PromptStatus.None : PromptStatus.Cancel, Point3d.Origin);
            return new PromptPointResult(PromptStatus.OK, pts[0]);
        }

        public PromptPointResult GetCorner(PromptCornerOptions options) => GetPoint(options);

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            Point3d[] pts = Read(options.Message);
            if (pts == null || pts.Length != 1) return new PromptEntityResult(PromptStatus.Cancel, ObjectId.Null);
            Entity e = Pick(pts[0], null);
            if (e != null && options.allowed.Count > 0 && !options.allowed.Any(t => t.IsInstanceOfType(e)))
            {
                WriteMessage(options.RejectMessage);
                e = null;
            }
            return new PromptEntityResult(e == null ? PromptStatus.Error : PromptStatus.OK, e?.ObjectId ?? ObjectId.Null);
        }

        public PromptSelectionResult GetSelection(PromptSelectionOptions options) => GetSelection(options, null);

        /// <summary>One point picks the entity nearest it; two points take all that lie wholly inside their window.</summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            // One line gives the whole selection, and an empty line cancels, while the CAD program
            // keeps asking for objects until an empty answer ends the selection.
            Point3d[] pts = Read(options.MessageForAdding);
            if (pts == null || pts.Length > 2) return new PromptSelectionResult(PromptStatus.Cancel);
            if (pts.Length == 2) return SelectWindow(pts[0], pts[1], filter);
            Entity e = Pick(pts[0], filter);
            return new PromptSelectionResult(e == null ? new Entity[0] : new[] { e });
        }

        public PromptSelectionResult SelectWindow(Point3d pt1, Point3d pt2) => SelectWindow(pt1, pt2, null);

        public PromptSelectionResult SelectWindow(Point3d pt1, Point3d pt2, SelectionFilter filter) =>
            new PromptSelectionResult(Space(filter).Where(e => Inside(e, pt1, pt2)));

        public PromptSelectionResult SelectWindowPolygon(Point3dCollection polygon) => SelectWindowPolygon(polygon, null);

        public PromptSelectionResult SelectWindowPolygon(Point3dCollection polygon, SelectionFilter filter) =>
            new PromptSelectionResult(Space(filter).Where(e => Corners(e).All(c => InPolygon(c, polygon))));

        public PromptSelectionResult SelectCrossingPolygon(Point3dCollection polygon, SelectionFilter filter) =>
            new PromptSelectionResult(Space(filter).Where(e => Crosses(e, polygon)));

        // Nothing is drawn by the stand-in, so there is nothing to regenerate.
        public void Regen() { }

        public ViewTableRecord GetCurrentView() => (ViewTableRecord)view.Copy();

        /// <summary>The view stays a plain top view; only its centre and size change.</summary>
        public void SetCurrentView(ViewTableRecord value)
        {
            view = new ViewTableRecord { CenterPoint = value.CenterPoint, Width = value.Width, Height = value.Height };
        }

        /// <summary>Prints the prompt and reads one line: "x,y" points separated by spaces; null for an empty line.
        /// A line that is not points is refused and the prompt asked again.</summary>
        static Point3d[] Read(string prompt)
        {
            while (true)
            {
                Console.Write(prompt);
                string line = Console.In.ReadLine();
                if (string.IsNullOrWhiteSpace(line)) return null;
                try
                {
                    return line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p =>
                    {
                        double[] v = p.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                        return new Point3d(v[0], v[1], v.Length > 2 ? v[2] : 0);
                    }).ToArray();
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
                {
                    Console.Write("\nInvalid point.");
                }
            }
        }

        IEnumerable<Entity> Space(SelectionFilter filter) => Selectable(document.Database).Where(e => filter == null || filter.Matches(e));

        /// <summary>
        /// Only model space is searched, and neither Visible nor the current view is consulted.
        /// </summary>
        internal static IEnumerable<Entity> Selectable(Database db) => db.ModelSpaceRecord.Entities.Where(e => e.Bounds != null);

        Entity Pick(Point3d p, SelectionFilter filter) =>
            Space(filter).Select(e => new { e, d = e.DistanceTo(p) }).Where(x => x.d <= PickBox).OrderBy(x => x.d).Select(x => x.e).FirstOrDefault();

        /// <summary>Wholly inside the window a..b, give or take rounding (1e-6).</summary>
        internal static bool Inside(Entity e, Point3d a, Point3d b)
        {
            const double tol = 1e-6;
            Extents3d x = e.Bounds.Value;
            return x.MinPoint.X >= Math.Min(a.X, b.X) - tol && x.MaxPoint.X <= Math.Max(a.X, b.X) + tol
                && x.MinPoint.Y >= Math.Min(a.Y, b.Y) - tol && x.MaxPoint.Y <= Math.Max(a.Y, b.Y) + tol;
        }

        static Point3d[] Corners(Entity e)
        {
            Extents3d x = e.Bounds.Value;
            return new[] { x.MinPoint, new Point3d(x.MaxPoint.X, x.MinPoint.Y, 0), x.MaxPoint, new Point3d(x.MinPoint.X, x.MaxPoint.Y, 0) };
        }

        static bool InPolygon(Point3d p, Point3dCollection poly)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                Point3d a = poly[i], b = poly[j];
                if (OnSegment(p, a, b)) return true;
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X) inside = !inside;
            }
            return inside;
        }

        static bool OnSegment(Point3d p, Point3d a, Point3d b) =>
            Math.Abs((b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X)) < 1e-9
            && p.X >= Math.Min(a.X, b.X) && p.X <= Math.Max(a.X, b.X) && p.Y >= Math.Min(a.Y, b.Y) && p.Y <= Math.Max(a.Y, b.Y);

        /// <summary>The entity's box lies inside the polygon, holds one of its corners, or an edge of each cross.</summary>
        static bool Crosses(Entity e, Point3dCollection poly)
        {
            Point3d[] box = Corners(e);
            if (box.Any(c => InPolygon(c, poly)) || poly.Any(p => InBox(p, box))) return true;
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < poly.Count; j++)
                    if (Cut(box[i], box[(i + 1) % 4], poly[j], poly[(j + 1) % poly.Count])) return true;
            return false;
        }

        static bool InBox(Point3d p, Point3d[] box) => p.X >= box[0].X && p.X <= box[2].X && p.Y >= box[0].Y && p.Y <= box[2].Y;

        static bool Cut(Point3d a, Point3d b, Point3d c, Point3d d)
        {
            double Side(Point3d p, Point3d q, Point3d r) => Math.Sign((q.X - p.X) * (r.Y - p.Y) - (q.Y - p.Y) * (r.X - p.X));
            return Side(a, b, c) * Side(a, b, d) < 0 && Side(c, d, a) * Side(c, d, b) < 0;
        }
    }
}
