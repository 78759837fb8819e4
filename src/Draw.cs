/*
 * Prepares and uses the active drawing for the plug-in's export work. It fills the shared static
 * list of plot device names that FormSelExport reads when it is built, so GetPlotDeviceNames has
 * to run before that dialog is opened. It also makes sure the plug-in's layers exist and writes a
 * selection out as its own drawing file. An Editor extension sets the current view to a given
 * window.
 */
using System;
using System.Collections.Generic;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;

namespace dradalix
{
    class Draw
    {
        /// <summary>
        /// 내보내기 대화상자가 보여주는 플롯 장치 목록
        /// </summary>
        public static List<string> PlotDeviceNames = new List<string>();

        /// <summary>
        /// Clears the list first, so calling this again refills it without repeating names.
        /// </summary>
        public void GetPlotDeviceNames()
        {
            PlotDeviceNames.Clear();
            foreach (string name in PlotSettingsValidator.Current.GetPlotDeviceList())
            {
                PlotDeviceNames.Add(name);
            }
        }

        /// <summary>
        /// 플러그인이 쓰는 레이어가 없으면 만듭니다: pubvar의 네 레이어와 도곽을 옮기는 DEFPOINTS.
        /// </summary>
        public void FirstCreateLayers()
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Opened for write because records may be added. The Has check comes first because
                // adding an existing name fails.
                LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
                // If two of these names are the same, the first one is added and Has finds it on
                // the next pass, so it is made only once.
                foreach (string name in new[] { pubvar.layName, pubvar.layName2, pubvar.layBlock, pubvar.layBlockM, "DEFPOINTS" })
                {
                    if (!lt.Has(name))
                    {
                        LayerTableRecord ltr = new LayerTableRecord();
                        ltr.Name = name;
                        lt.Add(ltr);
                        tr.AddNewlyCreatedDBObject(ltr, true);
                    }
                }
                // Disposing the transaction without Commit would undo the new layers.
                tr.Commit();
            }
        }

        /// <summary>
        /// WBLOCK: writes the selected entities to a new drawing file; base point "left" is the selection's
        /// lower-left corner.
        /// </summary>
        public void JWBlock_do(PromptSelectionResult sel, string fileName, string basePoint)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            // Precondition: the selection succeeded and holds at least one entity, because
            // sel.Value is used and ids[0] is read below.
            ObjectIdCollection ids = new ObjectIdCollection(sel.Value.GetObjectIds());
            Point3d bp = Point3d.Origin;
            if (basePoint.Equals("left"))
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // Starts from the first entity's box. An entity without bounds makes .Value
                    // throw here or in the loop.
                    Extents3d ext = ((Entity)tr.GetObject(ids[0], OpenMode.ForRead)).Bounds.Value;
                    foreach (ObjectId id in ids)
                    {
                        // ids[0] is added again, which leaves the box unchanged. For example,
                        // boxes (0,0)-(10,5) and (-3,2)-(4,8) give a MinPoint of (-3,0).
                        ext.AddExtents(((Entity)tr.GetObject(id, OpenMode.ForRead)).Bounds.Value);
                    }
                    // The transaction only reads, so ending it without Commit changes nothing.
                    bp = ext.MinPoint;
                }
            }
            // Any basePoint other than "left" keeps the origin. The new database is disposed once
            // it has been saved.
            using (Database wdb = db.Wblock(ids, bp))
            {
                wdb.SaveAs(fileName, DwgVersion.AC1027);
            }
        }
    }

    static class EditorExt
    {
        /// <summary>
        /// 현재 뷰를 min..max 창으로 확대합니다.
        /// </summary>
        public static void ZoomWindow20(this Editor ed, Point3d min, Point3d max)
        {
            // The view is a copy, so the changes below only take effect through SetCurrentView.
            using (ViewTableRecord view = ed.GetCurrentView())
            {
                // The corners may be given in either order. For example, min (420,297) and max
                // (0,0) give center (210,148.5), width 420 and height 297.
                view.CenterPoint = new Point2d((min.X + max.X) / 2, (min.Y + max.Y) / 2);
                view.Width = Math.Abs(max.X - min.X);
                view.Height = Math.Abs(max.Y - min.Y);
                ed.SetCurrentView(view);
            }
        }
    }
}
