// Stand-in for the CAD program's application API: documents, system variables, and the command line as standard output.
using System;
using System.Collections.Generic;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;

namespace ZwSoft.ZwCAD.ApplicationServices
{
    public static class Application
    {
        static readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "FILEDIA", 1 }, { "CMDECHO", 1 }, { "BACKGROUNDPLOT", 2 }, { "LTSCALE", 1.0 }, { "MENUNAME", "standin" }
        };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static object GetSystemVariable(string name) =>
            variables.TryGetValue(name, out object v) ? v : throw new Runtime.Exception("eInvalidInput");

        public static void SetSystemVariable(string name, object value)
        {
            if (!variables.ContainsKey(name)) throw new Runtime.Exception("eInvalidInput");
            variables[name] = value;
        }

        // The menus of the CAD program are not rebuilt: the menu calls show on the command line.
        public static void LoadPartialMenu(string fileName) { Console.WriteLine("\nLoadPartialMenu " + fileName); }
        public static bool UnloadPartialMenu(string fileName) { Console.WriteLine("\nUnloadPartialMenu " + fileName); return true; }
        public static void ShowAlertDialog(string message) { Console.WriteLine("\n" + message); }

        /// <summary>The COM automation object; the stand-in has none.</summary>
        public static object ZcadApplication => null;
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; internal set; }

        public Document Open(string fileName, bool forReadOnly)
        {
            var db = new Database(false, false);
            db.ReadDwgFile(fileName, FileOpenMode.OpenForReadAndAllShare, false, null);
            return MdiActiveDocument = new Document(db, fileName);
        }

        internal Document New() => MdiActiveDocument = new Document(new Database(true, false), "Drawing1.dwg");
    }

    public class Document
    {
        internal Document(Database db, string name)
        {
            Database = db;
            Name = name;
            Editor = new Editor(this);
        }

        public Database Database { get; }
        public Editor Editor { get; }
        public string Name { get; }
        public TransactionManager TransactionManager => Database.TransactionManager;
#pragma warning disable CS0067 // nothing runs LISP here, so it never ends
        public event EventHandler LispEnded;
#pragma warning restore CS0067

        public DocumentLock LockDocument() => new DocumentLock();

        // The command line and LISP of the CAD program are not rebuilt: what is sent shows on the command line.
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            Console.WriteLine("\n" + command);
        }

        public void CloseAndSave(string fileName)
        {
            Database.SaveAs(fileName, DwgVersion.AC1032);
            if (Application.DocumentManager.MdiActiveDocument == this) Application.DocumentManager.New();
        }
    }

    public sealed class DocumentLock : IDisposable
    {
        public void Dispose() { }
    }
}
