// Stand-in for the CAD program's database API: objects, transactions that undo on abort, symbol tables and the drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.GraphicsInterface;
using ZwSoft.ZwCAD.Runtime;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite, ForNotify }
    public enum FileOpenMode { OpenForReadAndReadShare, OpenForReadAndWriteNoShare, OpenForReadAndAllShare, OpenTryForReadShare }
    public enum DwgVersion { AC1027, AC1032 }
    public enum DxfCode { Start = 0, Text = 1, BlockName = 2, LayerName = 8 }
    public enum LineWeight { ByLineWeightDefault = -3, ByBlock = -2, ByLayer = -1 }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
    }

    public struct ObjectId : IEquatable<ObjectId>
    {
        internal readonly DBObject obj;
        internal ObjectId(DBObject o) { obj = o; }
        public static ObjectId Null => default(ObjectId);
        public bool IsNull => obj == null;
        public RXClass ObjectClass => new RXClass(obj.DxfName);
        public bool Equals(ObjectId o) => ReferenceEquals(obj, o.obj);
        public override bool Equals(object o) => o is ObjectId id && Equals(id);
        public override int GetHashCode() => obj == null ? 0 : obj.GetHashCode();
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
    }

    public class ObjectIdCollection : IEnumerable<ObjectId>
    {
        readonly List<ObjectId> items = new List<ObjectId>();
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) { items.AddRange(ids); }
        public int Add(ObjectId id) { items.Add(id); return items.Count - 1; }
        public int Count => items.Count;
        public ObjectId this[int i] => items[i];
        public IEnumerator<ObjectId> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class DBObjectCollection : IEnumerable<DBObject>
    {
        readonly List<DBObject> items = new List<DBObject>();
        public int Add(DBObject o) { items.Add(o); return items.Count - 1; }
        public IEnumerator<DBObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public abstract class DBObject : IDisposable
    {
        internal Database db;
        public ObjectId ObjectId => db == null ? ObjectId.Null : new ObjectId(this);
        public bool IsErased { get; private set; }
        // Objects are always open for write here; the transaction keeps what it needs to undo.
        public void UpgradeOpen() { }
        public void Erase() { IsErased = true; }
        public void Dispose() { }

        internal virtual string DxfName => GetType().Name.ToUpperInvariant();
        internal virtual void CopyLists() { }

        internal DBObject Copy()
        {
            var c = (DBObject)MemberwiseClone();
            c.CopyLists();
            return c;
        }

        internal void RestoreFrom(DBObject saved)
        {
            for (Type t = GetType(); t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(this, f.GetValue(saved));
            CopyLists();
        }
    }

    public class TransactionManager
    {
        internal readonly List<Transaction> open = new List<Transaction>();
        public Transaction StartTransaction()
        {
            var t = new Transaction(this);
            open.Add(t);
            return t;
        }
        public Transaction TopTransaction => open.LastOrDefault();
    }

    /// <summary>Keeps each object as it was when first opened; Abort, or Dispose without Commit, puts it back.
    /// A nested Commit hands what it kept to the transaction around it.</summary>
    public class Transaction : IDisposable
    {
        readonly TransactionManager manager;
        readonly Dictionary<DBObject, DBObject> kept = new Dictionary<DBObject, DBObject>();
        bool ended;

        internal Transaction(TransactionManager m) { manager = m; }

        /// <summary>
        /// The mode is ignored, and an erased object is returned like any other, unlike ZwCAD,
        /// where opening an erased object this way throws.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            if (id.IsNull) throw new Runtime.Exception("eNullObjectId");
            if (!kept.ContainsKey(id.obj)) kept[id.obj] = id.obj.Copy();
            return id.obj;
        }

        // The owner that the object was appended to is kept by this transaction already.
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }

        public void Commit()
        {
            End();
            Transaction outer = manager.TopTransaction;
            if (outer != null)
                foreach (var k in kept)
                    if (!outer.kept.ContainsKey(k.Key)) outer.kept[k.Key] = k.Value;
        }

        public void Abort()
        {
            End();
            foreach (var k in kept) k.Key.RestoreFrom(k.Value);
        }

        public void Dispose()
        {
            if (!ended) Abort();
        }

        /// <summary>
        /// Any open transaction may end here, in any order. In ZwCAD, ending one that is not the
        /// innermost open transaction fails.
        /// </summary>
        void End()
        {
            if (ended) throw new Runtime.Exception("eNotTopTransaction");
            ended = true;
            manager.open.Remove(this);
        }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; } = "";
    }

    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        internal List<ObjectId> records = new List<ObjectId>();
        internal override void CopyLists() { records = new List<ObjectId>(records); }

        public bool Has(string name) => Find(name) != null;
        public ObjectId this[string name] => (Find(name) ?? throw new Runtime.Exception("eKeyNotFound")).ObjectId;

        public ObjectId Add(SymbolTableRecord record)
        {
            if (Has(record.Name)) throw new Runtime.Exception("eDuplicateRecordName");
            record.db = db;
            records.Add(record.ObjectId);
            return record.ObjectId;
        }

        internal SymbolTableRecord Find(string name) =>
            this.Select(id => (SymbolTableRecord)id.obj).FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));

        public IEnumerator<ObjectId> GetEnumerator() => records.Where(id => !id.obj.IsErased).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockTable : SymbolTable { }
    public class LayerTable : SymbolTable { }
    public class TextStyleTable : SymbolTable { }

    public class LayerTableRecord : SymbolTableRecord
    {
        internal int colorIndex = 7;
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        public FontDescriptor Font { get; set; } = new FontDescriptor("Arial", false, false, 0, 0);
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        internal List<ObjectId> entities = new List<ObjectId>();
        internal override void CopyLists() { entities = new List<ObjectId>(entities); }

        internal Point3d Origin { get; set; }
        /// <summary>The drawing file of an external reference; empty for a block of this drawing.</summary>
        internal string PathName { get; set; } = "";
        public bool IsFromExternalReference => PathName.Length > 0;

        public Database GetXrefDatabase(bool includeUnresolved)
        {
            string path = Path.IsPathRooted(PathName) || db.Filename.Length == 0 ? PathName : Path.Combine(Path.GetDirectoryName(db.Filename), PathName);
            if (!File.Exists(path)) return null;
            var x = new Database(false, true);
            x.ReadDwgFile(path, FileOpenMode.OpenForReadAndAllShare, false, null);
            return x;
        }

        public ObjectId AppendEntity(Entity entity)
        {
            entity.db = db;
            entities.Add(entity.ObjectId);
            return entity.ObjectId;
        }

        internal IEnumerable<Entity> Entities => this.Select(id => (Entity)id.obj);

        public IEnumerator<ObjectId> GetEnumerator() => entities.Where(id => !id.obj.IsErased).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ViewTableRecord : SymbolTableRecord
    {
        public Point2d CenterPoint { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;
        public Point3d Target { get; set; }
        public double ViewTwist { get; set; }
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database db) => db.CurrentSpaceId;
    }

    public class LayoutManager
    {
        public static LayoutManager Current { get; } = new LayoutManager();
        Layout Model => ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.model;
        /// <summary>The stand-in's drawings have the model layout only.</summary>
        public string CurrentLayout => Model.LayoutName;
        public ObjectId GetLayoutId(string name) =>
            string.Equals(name, Model.LayoutName, StringComparison.OrdinalIgnoreCase) ? Model.ObjectId : ObjectId.Null;
    }

    public class Database : IDisposable
    {
        internal readonly BlockTable blocks = new BlockTable();
        internal readonly LayerTable layers = new LayerTable();
        internal readonly TextStyleTable styles = new TextStyleTable();
        internal readonly Layout model = new Layout("Model", true);
        internal string clayer = "0";

        /// <summary>
        /// Both arguments are ignored, so every database gets model space, layer 0 and Standard. In
        /// ZwCAD, buildDefaultDrawing false gives an empty database that is filled by reading a
        /// drawing into it.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            blocks.db = layers.db = styles.db = model.db = this;
            blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            layers.Add(new LayerTableRecord { Name = "0" });
            styles.Add(new TextStyleTableRecord { Name = "Standard" });
        }

        public TransactionManager TransactionManager { get; } = new TransactionManager();
        public ObjectId BlockTableId => blocks.ObjectId;
        public ObjectId LayerTableId => layers.ObjectId;
        public ObjectId TextStyleTableId => styles.ObjectId;
        public ObjectId CurrentSpaceId => blocks[BlockTableRecord.ModelSpace];
        public string Filename { get; private set; } = "";
        internal BlockTableRecord ModelSpaceRecord => (BlockTableRecord)CurrentSpaceId.obj;

        /// <summary>
        /// The open mode, code-page flag and password are ignored here, while ZwCAD uses them when
        /// opening the file.
        /// </summary>
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            DrawingFile.Read(this, fileName);
            Filename = fileName;
        }

        /// <summary>
        /// The version is ignored here. ZwCAD writes the file in the format that is given.
        /// </summary>
        public void SaveAs(string fileName, DwgVersion version)
        {
            DrawingFile.Write(this, fileName);
            Filename = fileName;
        }

        /// <summary>A new drawing holding copies of the entities, moved so that basePoint is its origin.</summary>
        public Database Wblock(ObjectIdCollection ids, Point3d basePoint)
        {
            var target = new Database(true, true);
            target.Import(ids.Select(id => (Entity)id.obj), target.ModelSpaceRecord, Matrix3d.Displacement(Point3d.Origin - basePoint));
            return target;
        }

        /// <summary>Defines a block of that name from the source drawing's model space.</summary>
        public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
        {
            var btr = new BlockTableRecord { Name = blockName };
            blocks.Add(btr);
            Import(dataBase.ModelSpaceRecord.Entities, btr, Matrix3d.Identity);
            return btr.ObjectId;
        }

        /// <summary>Copies entities of another drawing into dest, with the layers, styles and blocks they name.</summary>
        internal void Import(IEnumerable<Entity> entities, BlockTableRecord dest, Matrix3d transform)
        {
            foreach (Entity e in entities.ToList())
            {
                Entity c = e.Clone();
                c.TransformBy(transform);
                if (!layers.Has(c.Layer))
                    layers.Add(new LayerTableRecord { Name = c.Layer, colorIndex = ((LayerTableRecord)e.db.layers.Find(c.Layer))?.colorIndex ?? 7 });
                if (c is DBText t) t.TextStyleId = ImportStyle(t.TextStyleId);
                if (c is MText m) m.TextStyleId = ImportStyle(m.TextStyleId);
                if (c is BlockReference br && br.BlockTableRecord.obj.db != this)
                {
                    var src = (BlockTableRecord)br.BlockTableRecord.obj;
                    if (!blocks.Has(src.Name))
                    {
                        var copy = new BlockTableRecord { Name = src.Name, Origin = src.Origin, PathName = src.PathName };
                        blocks.Add(copy);
                        Import(src.Entities, copy, Matrix3d.Identity);
                    }
                    br.BlockTableRecord = blocks[src.Name];
                }
                dest.AppendEntity(c);
            }
        }

        ObjectId ImportStyle(ObjectId style)
        {
            if (style.IsNull || style.obj.db == this) return style;
            var src = (TextStyleTableRecord)style.obj;
            if (!styles.Has(src.Name)) styles.Add(new TextStyleTableRecord { Name = src.Name, Font = src.Font });
            return styles[src.Name];
        }

        public void Dispose() { }
    }
}
