/*
 * Reads TEXT and MTEXT labels from a rectangular part of a ZwCAD drawing and returns them as one
 * string in reading order. Each public reader clears the shared lists and selects entities. For
 * each kept label it appends the trimmed string to rlist2 and the rounded lower-left bound point
 * to ptsTextPos at the same index. get_sort then orders the distinct points, maps each one back to
 * its first label through get_arrayindex, fills rlist and joins it. The two rotating readers first
 * turn a matched block reference or polyline, and the text, by a given angle inside a transaction
 * that is then aborted, so the drawing keeps its original state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.ApplicationServices;
using Application = ZwSoft.ZwCAD.ApplicationServices.Application;

namespace dradalix
{
    /// <summary>
    /// The lists below are shared by all readers, and each public reader clears them first, so the
    /// results of an earlier call are lost when a new one starts.
    /// </summary>
    public class export_gettext
    {
        private Database db;
        private Editor ed;
        private Document doc;
        /// <summary>
        /// Labels in sorted order, filled by the sort helpers and joined into the result.
        /// </summary>
        private List<string> rlist = new List<string>();
        /// <summary>
        /// Trimmed label strings in selection order; index i pairs with ptsTextPos[i].
        /// </summary>
        private List<string> rlist2 = new List<string>();
        /// <summary>
        /// Lower-left bound points rounded to whole numbers, parallel to rlist2; labels whose
        /// corners round to the same whole coordinates count as one position when sorting.
        /// </summary>
        private List<Point3d> ptsTextPos = new List<Point3d>();

        public string orient = "L";//가로
        /// <summary>
        /// get_sort compares this only with "L" and "P"; the constructor always replaces this
        /// default.
        /// </summary>
        public string method = "L_R";
        /// <summary>
        /// With 1, labels are read left to right and joined with no separator. With 2 or more, they
        /// are read row by row and joined with spaces. Below 1, get_sort works on an empty string.
        /// </summary>
        public int textcount = 2;

        /// <summary>
        /// The stored document, database and editor are used by get_Layer_text and the two rotating
        /// readers; GetText_Area_pos_read2 uses the active document instead.
        /// </summary>
        public export_gettext(Document doc_, Database db_, Editor ed_, string method_,int textcount_)
        {
            doc = doc_;
            db = db_;
            ed = ed_;
            method = method_;
            this.textcount = textcount_;
        }

        /// <summary>
        /// Maps a box given as offsets in a reference frame onto the actual frame, then reads
        /// labels that cross that box widened by addvalue on every side. (X21,Y21) and (X31,Y31)
        /// are the box corners as offsets from the frame's lower-left corner.
        /// </summary>
        public string GetText_Area_pos_read2(Point3d minpfmain, Point3d maxfpmain, Point3d minpmain, Point3d maxpmain, double X21, double Y21, double X31, double Y31, int addvalue)
        {
            rlist.Clear();
            rlist2.Clear();
            ptsTextPos.Clear();

            double werw = maxfpmain.X - minpfmain.X;
            double werh = maxfpmain.Y - minpfmain.Y;
            double werw_dim = maxpmain.X - minpmain.X;
            double werh_dim = maxpmain.Y - minpmain.Y;

            Point3d pickedP01_dim;
            Point3d pickedP02_dim;

            // Scaling happens only when the widths differ, so equal widths with different heights
            // leave the offsets unscaled. Example: reference 100 by 50 and actual 200 by 100 give
            // resized and resized2 of 2, so X21 = 10 lands at minpmain.X + 20.
            if (werw != werw_dim)
            {
                double resized = werw_dim / werw;
                double resized2 = werh_dim / werh;

                pickedP01_dim = new Point3d(minpmain.X + (X21 * resized), minpmain.Y + (Y21 * resized2), 0);
                pickedP02_dim = new Point3d(minpmain.X + (X31 * resized), minpmain.Y + (Y31 * resized2), 0);
            }
            else
            {
                pickedP01_dim = new Point3d(minpmain.X + X21, minpmain.Y + Y21, 0);
                pickedP02_dim = new Point3d(minpmain.X + X31, minpmain.Y + Y31, 0);
            }
            
            Document mdiActiveDocument = Application.DocumentManager.MdiActiveDocument;
            Database workingDatabase = mdiActiveDocument.Database;
            Editor acadEditor = mdiActiveDocument.Editor;

            TypedValue[] filterList2 = new TypedValue[1];
            filterList2.SetValue(new TypedValue((int)DxfCode.Start, "MTEXT,TEXT"), 0);
            // The corners run lower-left, upper-left, upper-right, lower-right, taking pickedP01
            // as the lower-left and pickedP02 as the upper-right of the box. Example: P01 (0,0),
            // P02 (10,5) and addvalue 1 give (-1,-1), (-1,6), (11,6), (11,-1).
            var p4 = new Point3d(pickedP01_dim.X - addvalue, pickedP01_dim.Y - addvalue, 0);
            var p5 = new Point3d(pickedP01_dim.X - addvalue, pickedP02_dim.Y + addvalue, 0);
            var p6 = new Point3d(pickedP02_dim.X + addvalue, pickedP02_dim.Y + addvalue, 0);
            var p7 = new Point3d(pickedP02_dim.X + addvalue, pickedP01_dim.Y - addvalue, 0);
            var pts = new Point3dCollection();
            pts.Add(p4);
            pts.Add(p5);
            pts.Add(p6);
            pts.Add(p7);
            try
            {
                var filter2 = new SelectionFilter(filterList2);
                PromptSelectionResult acSSPrompt = null;
                // A crossing polygon also takes labels that only partly enter the box; any status
                // other than OK leaves the lists empty.
                acSSPrompt = acadEditor.SelectCrossingPolygon(pts, filter2);

                if (acSSPrompt.Status == PromptStatus.OK)
                {
                    // The document is locked and the transaction is read-only and disposed without
                    // commit, so nothing is written.
                    using (mdiActiveDocument.LockDocument())
                    {
                        using (Transaction acTrans = workingDatabase.TransactionManager.StartTransaction())
                        {

                            foreach (var acSSObjId in acSSPrompt.Value.GetObjectIds())
                            {
                                // The filter admits only TEXT and MTEXT, so every other id here is
                                // read as MText.
                                if (acSSObjId.ObjectClass.DxfName == "TEXT")
                                {
                                    var dbrefText = acTrans.GetObject(acSSObjId, OpenMode.ForRead) as DBText;
                                    Point3d minPt = dbrefText.Bounds.Value.MinPoint;
                                    // Convert.ToInt32 rounds to the nearest integer with ties to
                                    // even, so 12.5 becomes 12 and 13.5 becomes 14. A coordinate
                                    // outside the int range throws, which ends the loop in the
                                    // catch.
                                    Point3d p = new Point3d(Convert.ToInt32(minPt.X), Convert.ToInt32(minPt.Y), 0);
                                    rlist2.Add(dbrefText.TextString.Trim());
                                    ptsTextPos.Add(p);
                                }
                                else
                                {
                                    var dbrefText = acTrans.GetObject(acSSObjId, OpenMode.ForRead) as MText;
                                    Point3d minPt = dbrefText.Bounds.Value.MinPoint;
                                    Point3d p = new Point3d(Convert.ToInt32(minPt.X), Convert.ToInt32(minPt.Y), 0);
                                    // The Text property is used rather than Contents, so the
                                    // stored string is the displayed text without format codes.
                                    rlist2.Add(dbrefText.Text.Trim());
                                    ptsTextPos.Add(p);
                                }
                            }
                        }
                    }

                }

            }
            catch (System.Exception ex)
            {
                UtilP.InfoMsg("error", ex.Message.ToString());
            }

            // After an exception in the selection or the read, which is shown, the labels
            // gathered so far are still sorted and returned.
            return get_sort();
        }

        /// <summary>
        /// Chooses the reading order from method and textcount, and treats "L" and "P" alike. Any
        /// other method value leaves msg empty. The chosen text always passes through
        /// Util.replace_sr before it is returned.
        /// </summary>
        private string get_sort()
        {
            string msg = "";
            if (this.method.Equals("L") && this.textcount >= 2)
            {
                msg = get_sort_TB_LR();
            }else if(this.method.Equals("L") && this.textcount == 1)
            {
                msg = get_sort_LR();
            }
            else if (this.method.Equals("P") && this.textcount >= 2)
            {
                msg = get_sort_TB_LR();
            }else if(this.method.Equals("P") && this.textcount == 1)
            {
                msg = get_sort_LR();
            }
            
            return Util.replace_sr(msg);
        }

        /// <summary>
        /// Reads row by row, larger Y first and then smaller X, with a space after each label, so
        /// the result ends in a trailing space. Example: "A" at (10,50), "B" at (30,50) and "C" at
        /// (10,20) give "A B C ". A row needs an exact shared rounded Y, so labels one unit apart
        /// form separate rows.
        /// </summary>
        private string get_sort_TB_LR()
        {
            string msg = "";
            if (rlist2.Count > 0)
            {
                // Distinct merges labels that share a rounded position into a single position
                // entry. The lookup below searches the full list, which pairs with rlist2.
                // Y runs downward first, so the top row comes first. Within a row that shares an
                // exact rounded Y, labels go left to right.
                foreach (var v in ptsTextPos.Distinct().OrderByDescending(p => p.Y).ThenBy(p => p.X))
                {
                    // The point came from ptsTextPos, so get_arrayindex finds it. When two labels
                    // share a point, only the earlier one in selection order is taken.
                    int idx = get_arrayindex(v.X, v.Y);
                    rlist.Add(rlist2[idx]);
                }
                // rlist is cleared only by the public readers, so running a sort helper twice
                // after one read would repeat labels.
                for (int i = 0; i < rlist.Count; i++)
                {
                    msg += rlist[i] + " ";
                }
            }
            return msg;
        }

        /// <summary>
        /// Orders by rounded X only and concatenates with no separator. Example: "12" at X 40 and
        /// "AB" at X 10 give "AB12". Points with equal X keep their Distinct order, which follows
        /// selection order.
        /// </summary>
        private string get_sort_LR()
        {
            string msg = "";
            if (rlist2.Count > 0)
            {
                foreach (var v in ptsTextPos.Distinct().OrderBy(p => p.X))
                {
                    int idx = get_arrayindex(v.X, v.Y);
                    rlist.Add(rlist2[idx]);
                }
                for (int i = 0; i < rlist.Count; i++)
                {
                    msg += rlist[i];
                }
            }
            return msg;
        }

        /// <summary>
        /// Orders by X descending, then Y ascending, and concatenates without separators.
        /// </summary>
        private string get_sort_RL_TB()
        {
            string msg = "";
            if (rlist2.Count > 0)
            {
                foreach (var v in ptsTextPos.Distinct().OrderByDescending(p => p.X).ThenBy(p => p.Y))
                {
                    int idx = get_arrayindex(v.X, v.Y);
                    rlist.Add(rlist2[idx]);
                }
                for (int i = 0; i < rlist.Count; i++)
                {
                    msg += rlist[i];
                }
            }
            return msg;
        }

        /// <summary>
        /// Orders by Y descending only and concatenates without separators; labels with the same
        /// rounded Y keep selection order.
        /// </summary>
        private string get_sort_TB()
        {
            string msg = "";
            if (rlist2.Count > 0)
            {
                foreach (var v in ptsTextPos.Distinct().OrderByDescending(p => p.Y))
                {
                    int idx = get_arrayindex(v.X, v.Y);
                    rlist.Add(rlist2[idx]);
                }
                for (int i = 0; i < rlist.Count; i++)
                {
                    msg += rlist[i];
                }
            }
            return msg;
        }

        /// <summary>
        /// Linear search for the first index whose point equals (px, py). Exact equality works
        /// because every stored coordinate is a whole number from Convert.ToInt32. It returns 0
        /// when nothing matches, which would pick the first label.
        /// </summary>
        private int get_arrayindex(double px, double py)
        {
            int idx = 0;
            int found = 0;
            foreach (Point3d p in ptsTextPos)
            {
                if (p.X == px && p.Y == py)
                {
                    found = idx;
                    break;
                }
                idx++;
            }
            return found;
        }

        /// <summary>
        /// Reads labels on layer layernm inside the box from minp to maxp. With addvalue fixed at
        /// 0, the polygon is exactly that box. There is no try/catch here, so a failure while
        /// reading reaches the caller.
        /// </summary>
        public string get_Layer_text(Point3d minp, Point3d maxp, string layernm)
        {
            rlist.Clear();
            rlist2.Clear();
            ptsTextPos.Clear();


            int addvalue = 0;
            TypedValue[] filterList2 = new TypedValue[2];
            filterList2.SetValue(new TypedValue((int)DxfCode.Start, "MTEXT,TEXT"), 0);
            // The layer name goes into a DXF selection filter, which treats characters such as *
            // and # as wildcards, so such a name can match several layers.
            filterList2.SetValue(new TypedValue((int)DxfCode.LayerName, layernm), 1);

            var p1 = new Point3d(minp.X - addvalue, minp.Y - addvalue, 0);
            var p2 = new Point3d(minp.X - addvalue, maxp.Y + addvalue, 0);
            var p3 = new Point3d(maxp.X + addvalue, maxp.Y + addvalue, 0);
            var p4 = new Point3d(maxp.X + addvalue, minp.Y - addvalue, 0);
            var p5 = new Point3dCollection();
            p5.Add(p1);
            p5.Add(p2);
            p5.Add(p3);
            p5.Add(p4);
            var filter2 = new SelectionFilter(filterList2);
            PromptSelectionResult acSSPrompt = null;
            acSSPrompt = ed.SelectCrossingPolygon(p5, filter2);
            if (acSSPrompt.Status == PromptStatus.OK)
            {

                using (doc.LockDocument())
                {
                    using (Transaction acTrans = db.TransactionManager.StartTransaction())
                    {

                        foreach (var acSSObjId in acSSPrompt.Value.GetObjectIds())
                        {
                            if (acSSObjId.ObjectClass.DxfName == "TEXT")
                            {
                                var dbrefText = acTrans.GetObject(acSSObjId, OpenMode.ForRead) as DBText;
                                Point3d minPt = dbrefText.Bounds.Value.MinPoint;
                                Point3d p = new Point3d(Convert.ToInt32(minPt.X), Convert.ToInt32(minPt.Y), 0);
                                rlist2.Add(dbrefText.TextString.Trim());
                                ptsTextPos.Add(p);
                            }
                            else
                            {
                                var dbrefText = acTrans.GetObject(acSSObjId, OpenMode.ForRead) as MText;
                                Point3d minPt = dbrefText.Bounds.Value.MinPoint;
                                Point3d p = new Point3d(Convert.ToInt32(minPt.X), Convert.ToInt32(minPt.Y), 0);
                                rlist2.Add(dbrefText.Text.Trim());
                                ptsTextPos.Add(p);
                            }
                        }
                    }
                }

            }
            else
            {

                // Shown when nothing is selected; the method still returns the sorted result of
                // the empty lists.
                UtilP.InfoMsg("error", "자료 없음 2!");
            }
            return get_sort();
        }


        /// <summary>
        /// Reads labels in an offset box after turning the block reference named bname, and the
        /// TEXT entities, by ang degrees about the box's second corner. minfmain and maxfpmain are
        /// the reference extents; minpmain and maxpmain are the actual ones.
        /// </summary>
        public string GetText_Area_pos_read_Portate_INSERT(Point3d minfmain, Point3d maxfpmain, Point3d minpmain, Point3d maxpmain, double X21, double Y21, double X31, double Y31, int addvalue,string bname,string textlayer_,int ang)
        {
            rlist.Clear();
            rlist2.Clear();
            ptsTextPos.Clear();
            double val = Util.DegreeToRadian(ang);
            double werw_0 = maxfpmain.X - minfmain.X;
            double werh_0 = maxfpmain.Y - minfmain.Y;
            double wmax_0 = 0;
            // wmax_0 and wmax hold the longer side of each frame; the offsets are rescaled only
            // when these differ.
            if (werw_0 >= werh_0) { wmax_0 = werw_0; } else { wmax_0 = werh_0; }
            
            double werw = maxpmain.X - minpmain.X;
            double werh = maxpmain.Y - minpmain.Y;
            double wmax = 0;
            if (werw >= werh) { wmax = werw; } else { wmax = werh; }
            //여기서 resize 처리

            Point3d pickedP01;
            Point3d pickedP02;

            if (wmax_0 != wmax)
            {
                // Each axis is scaled by the actual side over the reference's other side, pairing
                // width with height. Example: reference 200 by 100 and actual 50 by 100 give val2
                // = 50/100 = 0.5 and val3 = 100/200 = 0.5, so X21 = 40 becomes 20. The scaled
                // offsets are used again in the window test below.
                double val2 = werw / werh_0;
                double val3 = werh / werw_0;
                X21 = X21 * val2;
                X31 = X31 * val2;
                Y21 = Y21 * val3;
                Y31 = Y31 * val3;
                pickedP01 = new Point3d(minpmain.X + X21, minpmain.Y + Y21, 0);
                pickedP02 = new Point3d(minpmain.X + X31, minpmain.Y + Y31, 0);
            }
            else
            {
                pickedP01 = new Point3d(minpmain.X + X21, minpmain.Y + Y21, 0);
                pickedP02 = new Point3d(minpmain.X + X31, minpmain.Y + Y31, 0);
            }

            TypedValue[] filterList2 = new TypedValue[1];
            // MTEXT passes this filter, but the second pass keeps only TEXT.
            filterList2.SetValue(new TypedValue((int)DxfCode.Start, "INSERT,TEXT,MTEXT"), 0);
            var filter2 = new SelectionFilter(filterList2);
            PromptSelectionResult acSSPrompt = null;
            // A window selection takes only entities lying wholly inside the actual frame. It runs
            // before the transaction and outside the try.
            acSSPrompt = ed.SelectWindow(minpmain, maxpmain, filter2);
            try
            {
                if (acSSPrompt.Status == PromptStatus.OK)
                {
                    using (doc.LockDocument())
                    {
                        using (Transaction acTrans = db.TransactionManager.StartTransaction())
                        {
                            foreach (var acSSObjId in acSSPrompt.Value.GetObjectIds())
                            {
                                // Entities are opened for write because they are rotated; the
                                // abort below drops those changes.
                                var ent = acTrans.GetObject(acSSObjId, OpenMode.ForWrite) as Entity;
                                bool isfind = false;
                                var br = ent as BlockReference;
                                if (br != null)
                                {
                                    if (br.Bounds.HasValue)
                                    {
                                        // Only a reference that has bounds and a matching name is
                                        // rotated. With several matches, the frame comes from the
                                        // last one in selection order.
                                        if(br.Name.Equals(bname))
                                        {
                                            isfind = true;
                                        }
                                    }
                                }

                                if (isfind == true)
                                {
                                    // The rotation is about pickedP02, which was computed before
                                    // any rotation; a positive ang turns counterclockwise about Z.
                                    Matrix3d mat = Matrix3d.Rotation(val, Vector3d.ZAxis, pickedP02);
                                    ent.TransformBy(mat);
                                    //다시 가져오기;   
                                    var br2 = ent as BlockReference;
                                    if (br2 != null)
                                    {
                                        if (br2.Bounds.HasValue)
                                        {
                                            // The frame is replaced by the rotated block's bounds,
                                            // which the window test in the next pass measures
                                            // from.
                                            minpmain = br2.Bounds.Value.MinPoint;
                                            maxpmain = br2.Bounds.Value.MaxPoint;
                                        }
                                    }
                                }

                            }

                            //다시 재계산
                            foreach (var acSSObjId in acSSPrompt.Value.GetObjectIds())
                            {
                                var ent = acTrans.GetObject(acSSObjId, OpenMode.ForWrite) as Entity;
                                // Text is turned by the same matrix as the block, so it keeps its
                                // place relative to the rotated frame.
                                if (acSSObjId.ObjectClass.DxfName == "TEXT")
                                {
                                    Matrix3d mat = Matrix3d.Rotation(val, Vector3d.ZAxis, pickedP02);
                                    ent.TransformBy(mat);
                                    var dbText = ent as DBText;
                                    if (dbText.Bounds.HasValue)
                                    {
                                        Point3d minPt = dbText.Bounds.Value.MinPoint;
                                        // The test box runs from minpmain plus (X21,Y21) to
                                        // minpmain plus (X31,Y31), using the rotated frame's
                                        // corner and the scaled offsets, with inclusive edges.
                                        // Only the lower-left bound corner has to fall inside.
                                        if (minPt.X >= minpmain.X+X21 && minPt.X <= (minpmain.X+X31) && minPt.Y >= (minpmain.Y+Y21) && minPt.Y <= (minpmain.Y+Y31))
                                        {
                                            Point3d pp = new Point3d(Convert.ToInt32(minPt.X), Convert.ToInt32(minPt.Y), 0);
                                            rlist2.Add(dbText.TextString.Trim());
                                            ptsTextPos.Add(pp);
                                        }

                                    }
                                }
                            }

                            // Aborting drops every rotation while the collected strings and
                            // positions stay in the lists. If an exception comes first, the
                            // transaction is disposed uncommitted, and its changes are dropped as
                            // well.
                            acTrans.Abort();

                        }

                    }
                }

            }
            catch (System.Exception ex)
            {
                UtilP.InfoMsg("error", ex.Message.ToString());
            }

            // Sorting runs on the rotated positions, so reading order follows the turned frame.
            return get_sort();

        }


        /// <summary>
        /// Follows the same flow as the block variant, but the frame entity is a lightweight
        /// polyline whose color index, lineweight and layer all equal the given values.
        /// </summary>
        public string GetText_Area_pos_read_Portate_POLY(Point3d minfmain, Point3d maxfpmain, Point3d minpmain, 
            Point3d maxpmain, double X21, double Y21, double X31, double Y31, int addvalue,LineWeight  lineWeight,
            string textlayer_, int ang,string polylayer,int colorindex)
        {
            rlist.Clear();
            rlist2.Clear();
            ptsTextPos.Clear();
            double val = Util.DegreeToRadian(ang);
            double werw_0 = maxfpmain.X - minfmain.X;
            double werh_0 = maxfpmain.Y - minfmain.Y;
            double wmax_0 = 0;
            if (werw_0 >= werh_0) { wmax_0 = werw_0; } else { wmax_0 = werh_0; }

            double werw = maxpmain.X - minpmain.X;
            double werh = maxpmain.Y - minpmain.Y;
            double wmax = 0;
            if (werw >= werh) { wmax = werw; } else { wmax = werh; }
            //여기서 resize 처리

            Point3d pickedP01;
            Point3d pickedP02;

            // The scaling is the same cross pairing as in the block variant: actual width over
            // reference height for X, and actual height over reference width for Y.
            if (wmax_0 != wmax)
            {
                double val2 = werw / werh_0;
                double val3 = werh / werw_0;
                X21 = X21 * val2;
                X31 = X31 * val2;
                Y21 = Y21 * val3;
                Y31 = Y31 * val3;
                pickedP01 = new Point3d(minpmain.X + X21, minpmain.Y + Y21, 0);
                pickedP02 = new Point3d(minpmain.X + X31, minpmain.Y + Y31, 0);
            }
            else
            {
                pickedP01 = new Point3d(minpmain.X + X21, minpmain.Y + Y21, 0);
                pickedP02 = new Point3d(minpmain.X + X31, minpmain.Y + Y31, 0);
            }

            TypedValue[] filterList2 = new TypedValue[1];
            // MTEXT is selected here too but skipped by the second pass.
            filterList2.SetValue(new TypedValue((int)DxfCode.Start, "LWPOLYLINE,TEXT,MTEXT"), 0);
            var filter2 = new SelectionFilter(filterList2);
            PromptSelectionResult acSSPrompt = null;
            acSSPrompt = ed.SelectWindow(minpmain, maxpmain, filter2);
            try
            {
                if (acSSPrompt.Status == PromptStatus.OK)
                {
                    using (doc.LockDocument())
                    {
                        using (Transaction acTrans = db.TransactionManager.StartTransaction())
                        {
                            Polyline pl = null;

                            foreach (var acSSObjId in acSSPrompt.Value.GetObjectIds())
                            {
                                var ent = acTrans.GetObject(acSSObjId, OpenMode.ForWrite) as Entity;
                                bool isfind = false;
                                pl = ent as Polyline;
                                if (pl != null)
                                {
                                    // All three must match exactly. The layer test uses string ==,
                                    // so it is case-sensitive.
                                    if(pl.ColorIndex==colorindex && pl.LineWeight==lineWeight && pl.Layer == polylayer)
                                    {
                                        isfind = true;
                                    }
                                }
                                
                                if (isfind == true)
                                {
                                    // Lay matrix quay, input goc quay voi unit la radian
                                    Matrix3d mat = Matrix3d.Rotation(val, Vector3d.ZAxis, pickedP02);
                                    ent.TransformBy(mat);
                                    //다시 가져오기;   
                                    if (pl != null)
                                    {
                                        // Bounds is assumed present for a matched polyline. If it
                                        // is missing, the catch shows the exception and only the
                                        // labels read so far are sorted.
                                        minpmain = ent.Bounds.Value.MinPoint;
                                        // With several matching polylines, the frame comes from
                                        // the last one in selection order.
                                        maxpmain = ent.Bounds.Value.MaxPoint;
                                    }
                                }

                            }

                            //다시 재계산
                            foreach (var acSSObjId in acSSPrompt.Value.GetObjectIds())
                            {
                                var ent = acTrans.GetObject(acSSObjId, OpenMode.ForWrite) as Entity;
                                // Only TEXT labels are turned and tested, by the same matrix that
                                // was applied to the polyline.
                                if (acSSObjId.ObjectClass.DxfName == "TEXT")
                                {
                                    Matrix3d mat = Matrix3d.Rotation(val, Vector3d.ZAxis, pickedP02);
                                    ent.TransformBy(mat);
                                    var dbText = ent as DBText;
                                    if (dbText.Bounds.HasValue)
                                    {
                                        Point3d minPt = dbText.Bounds.Value.MinPoint;
                                        if (minPt.X >= minpmain.X + X21 && minPt.X <= (minpmain.X + X31) 
                                            && minPt.Y >= (minpmain.Y + Y21) && minPt.Y <= (minpmain.Y + Y31))
                                        {
                                            Point3d pp = new Point3d(Convert.ToInt32(minPt.X), Convert.ToInt32(minPt.Y), 0);
                                            rlist2.Add(dbText.TextString.Trim());
                                            ptsTextPos.Add(pp);
                                        }

                                    }
                                }
                            }

                            // Aborting drops the rotations of the polyline and text, so the
                            // drawing keeps its original state while the read labels are kept.
                            acTrans.Abort();

                        }

                    }
                }

            }
            catch (System.Exception ex)
            {
                UtilP.InfoMsg("error", ex.Message.ToString());
            }

            // The lists hold rotated positions, so get_sort orders the labels as they read in the
            // turned frame.
            return get_sort();

        }

    }
}
