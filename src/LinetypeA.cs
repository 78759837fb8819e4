/*
 * Pairs a linetype name with its database ObjectId as a value type. Copies are independent, and a
 * default instance has a null Name and ObjectId.Null.
 */
using ZwSoft.ZwCAD.DatabaseServices;

using System.Windows.Input; //Command
using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.Geometry;

using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.ApplicationServices;

namespace dradalix
{
    public struct LinetypeA
    {
        public LinetypeA(string name, ObjectId id)
        {
            Name = name;
            ObjectId = id;
        }
        public string Name { get; set; }
        public ObjectId ObjectId { get; set; }
    }
}
