/*
 * Exports drawing frames from model space as separate DWG files, PDFs or prints, one output per
 * frame, and adds commands that restyle text, line frames up in a row, and insert and explode a
 * folder of DWG files. The apd command reads its settings from a dialog into instance fields.
 * apd_1 or apd_2 then has the user pick one sample frame, a block reference or a polyline, whose
 * layer, color, line weight and orientation become the template; apd_2 also takes two title-text
 * rectangles. FilterSelectionSet finds the frames in a user window that fit the template and
 * appends each one to the parallel lists ptsMin, ptsMax, ptsScale, ptsWidth and ptsAng.
 * FilterSelectionSet_do walks the distinct frames from the top row down and left to right, names
 * each one by the cno rule, writes it with JWBlock_do, sends PDF or print jobs through the Lisp
 * helper, and may finish with PLOT5. These steps pass data only through fields, so they must run
 * in that order on one instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.PlottingServices;
using ZwSoft.ZwCAD;

namespace dradalix
{
    /// <summary>
    /// Holds the whole state of one export run in instance fields, so the sequence apd, apd_1 or
    /// apd_2, FilterSelectionSet and FilterSelectionSet_do must run on the same instance. The font,
    /// apm and union commands use little of this state and can run on their own.
    /// </summary>
    public class export
    {
        /// <summary>
        /// Percentage added to the plot scale by conMargin. apd sets it from the twelfth dialog
        /// field through Util.ConSpaceZero.
        /// </summary>
        int margin;
        /// <summary>
        /// Width of a picked polyline frame, rounded to an integer, or 0 for block frames. Above
        /// 100, FilterSelectionSet matches frames by layer instead of by block name.
        /// </summary>
        double polywid = 0;
        /// <summary>
        /// "WI" makes the region searches use a plain window. Any other value uses a window polygon
        /// enlarged by the pad. Only "WI" is ever assigned in this class.
        /// </summary>
        string filtermethod = "WI";
        string filtername = "";
        /// <summary>
        /// Pad, in drawing units, around the user window in FilterSelectionSet's polygon mode. apd
        /// resets it to 10.
        /// </summary>
        int padskip1 = 10;
        /// <summary>
        /// Pad around each frame when execFilter_block collects the entities to write out or to
        /// move. The value is 10.
        /// </summary>
        int padskip2 = 10;

        private string layer_nm = "";       //레이어명 번호
        private string layer_cnt = "";      //레이어명 번호
        private string textlayer = "";      //텍스트위치 레이어
        /// <summary>
        /// "0" builds file names from layer text, "1" from fname plus a running number, and "2"
        /// from text found at the rectangles picked in apd_2.
        /// </summary>
        string cno = "";                     //도면번호 사용여부
        /// <summary>
        /// "1" plots PDFs to fit the paper, and any other value uses the computed scale. Printing
        /// uses the scale only for "0" and fits the paper otherwise.
        /// </summary>
        string zoom = "";
        RegisterTool rt = new RegisterTool();
        Draw draw = new Draw();
        DwgSeper dwgs = new DwgSeper();
        /// <summary>
        /// PDF paths handed to lisp in this instance. PDF_DELAY waits until each of them exists.
        /// </summary>
        private List<string> pdfFiles = new List<string>();
        /// <summary>
        /// Scale text for each written DWG, added in do_wblock in step with dwfFiles.
        /// </summary>
        private List<string> scales = new List<string>();

        private string plotname = "DWG To PDF.pc3";
        /// <summary>
        /// Media name used for the scale lookups in get_asch and passed to lisp. apd overwrites it
        /// with the first "^" part of the third dialog field.
        /// </summary>
        private string papersize = "ISO A3 (420.00 x 297.00 mm) ";
        /// <summary>
        /// Second "^" part of that field. It is handed to PLOT5 as the media name.
        /// </summary>
        private string papersizeori = "ISO A3 (420.00 x 297.00 mm) ";
        /// <summary>
        /// Output root folder. apd appends a backslash to it and may create the dwg and pdf
        /// subfolders under it.
        /// </summary>
        private string folder = "c:\\1\\";
        private string fname = "";
        private string stylectb = "c:\\1\\";
        private string layoutName = "";
        /// <summary>
        /// apd_1 stores the layer of the picked frame here, and apd_2 stores the block name of a
        /// block frame. get_filename passes it to the rotated INSERT text lookup.
        /// </summary>
        private string blockname = "";
        /// <summary>
        /// "API" lets FilterSelectionSet_do end by running PLOT5. apd reads this value from
        /// Configinput.ini.
        /// </summary>
        string selectplot = "API";
        /// <summary>
        /// Set to "INSERT" only when apd_2 picks a block frame. It chooses between the INSERT and
        /// the POLY rotated text lookup in get_filename.
        /// </summary>
        string selectent = "POLY";
        string polyLayer = "";
        /// <summary>
        /// Extents of the sample frame picked in apd_1 or apd_2. The offsets X21 to Y31t are
        /// measured from minp1.
        /// </summary>
        ZwSoft.ZwCAD.Geometry.Point3d minp1;
        ZwSoft.ZwCAD.Geometry.Point3d maxp1;
        /// <summary>
        /// Corners of the rectangle around the sequence-number text of the sample frame, picked in
        /// apd_2.
        /// </summary>
        ZwSoft.ZwCAD.Geometry.Point3d minp11;
        ZwSoft.ZwCAD.Geometry.Point3d maxp11;
        /// <summary>
        /// Corners of the rectangle around the drawing-name text of the sample frame, picked in
        /// apd_2.
        /// </summary>
        ZwSoft.ZwCAD.Geometry.Point3d minp11t;
        ZwSoft.ZwCAD.Geometry.Point3d maxp11t;
        /// <summary>
        /// Passed to FilterSelectionSet, which replaces it with padskip1.
        /// </summary>
        int addvalue = 1;
        /// <summary>
        /// Start number as text. With cno "1", each frame's seq is added to it. With cno "0", it is
        /// put in front of the name.
        /// </summary>
        string fcnt = "1";
        /// <summary>
        /// Offsets of the two text rectangles from minp1, handed with each frame's corners to
        /// export_gettext. Example: minp1 (1000,2000) and a number box starting at (1350,2010) give
        /// X21 350 and Y21 10.
        /// </summary>
        double X21;
        double Y21;
        double X31;
        double Y31;
        double X21t;
        double Y21t;
        double X31t;
        double Y31t;
        /// <summary>
        /// Orientation of the sample frame: "P" when it is taller than wide, else "L". It is
        /// compared with each frame's orientation to choose the text lookup.
        /// </summary>
        string orientSelect = "L";
        /// <summary>
        /// Color of a sample polyline frame. FilterSelectionSet keeps only polylines that match
        /// both this color and lineWeight.
        /// </summary>
        int colorindex;
        /// <summary>
        /// Rotation, in radians, of the last sample block frame. It keeps its earlier value when
        /// the sample is a polyline.
        /// </summary>
        double angleOri = 0;
        LineWeight lineWeight;
        /// <summary>
        /// Three flags joined by "_": DWG, PDF and print, each "1" when on. FilterSelectionSet
        /// reads the second flag only for its prompt text.
        /// </summary>
        string work = "";

        //폼PDF,프린트
        List<Point3d> ptsMin = new List<Point3d>();
        /// <summary>
        /// ptsMin, ptsMax, ptsScale, ptsWidth and ptsAng are parallel lists: entry i of each
        /// describes the same frame, so all five must always be added to together.
        /// </summary>
        List<Point3d> ptsMax = new List<Point3d>();
        List<double> ptsAng = new List<double>();
        /// <summary>
        /// Truncated X scale of block frames as text, or "0" for polylines. A value of 0 or 1 makes
        /// FilterSelectionSet_do derive the scale from the width.
        /// </summary>
        List<string> ptsScale = new List<string>();
        List<string> ptsWidth = new List<string>();

        //유니온 도면출력 영역
        List<string> rlist11 = new List<string>();
        List<string> rlist11t = new List<string>();
        List<Point3d> ptsMin11 = new List<Point3d>();
        List<Point3d> ptsMin22 = new List<Point3d>();
        List<int> rlisttext11 = new List<int>();
        List<Task> PDFTasks = new List<Task>();
        Lisp lisp = new Lisp();
        /// <summary>
        /// Progress window shared by FilterSelectionSet and FilterSelectionSet_do. Each creates a
        /// new one and closes it at the end or in its catch.
        /// </summary>
        FmProgress form1;

        [DllImport("accore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int acedTrans(double[] point, IntPtr fromRb, IntPtr toRb, int disp, double[] result);

        /// <summary>
        /// Entry command. It reads the plot mode, clears the frame lists and takes twelve
        /// ";"-separated settings from the export dialog in this order: work, device, paper
        /// "name^original", style table, folder, file name, start number, cno, zoom, two layer
        /// names and margin. It then hands over to apd_1 or apd_2.
        /// </summary>
        [CommandMethod("apd")]
        public void apd(string tag)
        {
            // The value read for PLOT/PLOT later decides whether FilterSelectionSet_do ends with
            // PLOT5. "API" is both the default given here and the value that triggers it.
            selectplot = Util.read_ini("PLOT", "PLOT", "API", 132, dbconn.ExePath + "Configinput.ini");
            try
            {
                // Clearing the previews, tasks and frame lists lets the same instance run the
                // command again without exporting frames left from the previous run.
                lisp.pdfPreview.Clear();
                PDFTasks.Clear();

                ptsMin.Clear();
                ptsMax.Clear();
                ptsScale.Clear();
                ptsWidth.Clear();
                ptsAng.Clear();
                // FilterSelectionSet reads filtermethod and padskip1, so they are reset before any
                // selection happens.
                filtermethod = "WI";
                padskip1 = 10;
                padskip2 = 10;

                lisp.selectplot = selectplot;
                string tag1 = "";
                string tag2 = "";
                if (WUtil.Call_FormSelExport_Print(tag, tag2, ref tag1) == System.Windows.Forms.DialogResult.OK)
                {
                    // A reply with fewer than twelve parts makes the indexing below throw, and the
                    // catch reports the error.
                    string[] selstr = tag1.Split(new string[] { ";" }, System.StringSplitOptions.None);
                    plotname = "DWG To PDF.pc3";
                    papersize = "ISO A3 (420.00 x 297.00 mm) ";
                    folder = "c:\\1\\";
                    stylectb = "c:\\1\\";
                    addvalue = 1;
                    fcnt = "1";
                    work = selstr[0];
                    plotname = selstr[1];
                    // Without a "^", only one part results, so papersize keeps its "ISO A3"
                    // default and papersizeori keeps whatever value it already held.
                    string[] pz = selstr[2].Split(new string[] { "^" }, StringSplitOptions.None);
                    if (pz.Length >= 2)
                    {
                        papersize = pz[0];
                        papersizeori = pz[1];
                    }
                    stylectb = selstr[3];
                    folder = selstr[4];
                    fname = selstr[5];
                    fcnt = selstr[6];
                    cno = selstr[7];
                    zoom = selstr[8];
                    layer_nm = selstr[9];
                    layer_cnt = selstr[10];
                    margin = Util.ConSpaceZero(selstr[11]);
                    lisp.device_name = plotname;
                    lisp.paper_size = papersize;
                    // The backslash is appended so later paths can be built as folder plus "dwg\"
                    // or "pdf\".
                    folder = folder + "\\";
                    // An empty folder setting becomes a single backslash and skips folder
                    // creation, as does a one-character setting, which becomes two characters.
                    if (folder.Length > 2)
                    {
                        // work must have at least two "_" parts here, or indexing [1] throws.
                        // FilterSelectionSet_do later needs a third part.
                        string[] workvalue = work.Split(new string[] { "_" }, StringSplitOptions.None);
                        if (workvalue[0].Equals("1"))
                        {
                            Util.CreateDir_busi_single(folder, "dwg");
                        }
                        if (workvalue[1].Equals("1"))
                        {
                            Util.CreateDir_busi_single(folder, "pdf");
                        }
                    }
                    // cno "0" and "1" need only the frame. Every other value also needs the two
                    // text rectangles that apd_2 asks for.
                    if (cno.Equals("0") || cno.Equals("1"))
                    {
                        apd_1("1");
                    }
                    else
                    {
                        apd_2("1");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Util.InfoMsg("error apd=>", ex.Message.ToString());
            }
        }


        /// <summary>
        /// Asks for exactly one sample frame, records what identifies it, then calls
        /// FilterSelectionSet to collect every similar frame and FilterSelectionSet_do to export
        /// them. It returns early, skipping the export, on a cancel, on a count other than one, or
        /// on an xref it cannot use. The tag argument is not read.
        /// </summary>
        public void apd_1(string tag)
        {
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;
                using (doc.LockDocument())
                {
                    using (Transaction acTrans1 = db.TransactionManager.StartTransaction())
                    {
                        BlockTable acBlkTbl;
                        acBlkTbl = acTrans1.GetObject(db.BlockTableId,
                                                        ZwSoft.ZwCAD.DatabaseServices.OpenMode.ForWrite)
                                                                as BlockTable;
                        // Only block references and polylines can serve as a sample frame.
                        SelectionFilter filter = new SelectionFilter(new[]
                        {
                        new TypedValue((int)DxfCode.Start, "INSERT,POLYLINE,LWPOLYLINE")
                        }
                        );
                        PromptSelectionOptions opts = new PromptSelectionOptions();
                        opts.MessageForAdding = "도면외곽 블럭을  선택 하세요: ";

                        ZwSoft.ZwCAD.EditorInput.PromptSelectionResult res = ed.GetSelection(opts, filter);
                        if (res.Status != PromptStatus.OK)
                        {
                            acTrans1.Dispose();
                            return;
                        }

                        if (res.Status == PromptStatus.OK)
                        {
                            polywid = 0;
                            SelectionSet selSet = res.Value;
                            // Exactly one object is required because its properties become the
                            // template for the whole run.
                            if (selSet.Count != 1)
                            {
                                System.Windows.Forms.MessageBox.Show("도곽 객체를 한개만 선택바랍니다.!");
                                return;
                            }

                            BlockTableRecord btr = (BlockTableRecord)acTrans1.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], ZwSoft.ZwCAD.DatabaseServices.OpenMode.ForRead);
                            foreach (ZwSoft.ZwCAD.EditorInput.SelectedObject slObj in selSet)
                            {
                                if (slObj != null)
                                {
                                    ZwSoft.ZwCAD.DatabaseServices.Entity acEnt = acTrans1.GetObject(slObj.ObjectId, OpenMode.ForRead) as ZwSoft.ZwCAD.DatabaseServices.Entity;
                                    // The layer of the sample is stored in blockname whatever its
                                    // type, before the null check below.
                                    blockname = acEnt.Layer;
                                    orientSelect = GetOrient(acEnt);
                                    if (acEnt != null)
                                    {
                                        Polyline mPoly = acEnt as Polyline;
                                        if (mPoly != null)
                                        {
                                            selectent = "POLY";
                                            polyLayer = mPoly.Layer;
                                            lineWeight = mPoly.LineWeight;
                                            colorindex = mPoly.ColorIndex;
                                            // For a polyline frame, its color, line weight and
                                            // layer become the match criteria. Its width later
                                            // decides in FilterSelectionSet whether frames are
                                            // matched by layer or by block name.
                                            minp1 = acEnt.Bounds.Value.MinPoint;
                                            maxp1 = acEnt.Bounds.Value.MaxPoint;

                                            double mPolyLength = 0.0;
                                            get_PolyWidth(mPoly, ref minp1, ref maxp1);
                                            mPolyLength = maxp1.X - minp1.X;
                                            // Convert.ToInt32 rounds the width to the nearest
                                            // integer. For example, 8399.6 gives polywid 8400,
                                            // while the name passed on stays "POLY_8399.6".
                                            polywid = Convert.ToInt32(mPolyLength);
                                            FilterSelectionSet("POLY_" + mPolyLength.ToString(), addvalue);
                                        }
                                        else
                                        {
                                            BlockReference ent = acEnt as BlockReference;
                                            // angleOri keeps its earlier value when the sample is
                                            // not a block reference.
                                            angleOri = ent != null ? ent.Rotation : angleOri;
                                            if (ent != null)
                                            {
                                                // apd_1 marks block frames as "POLY" too, because
                                                // only apd_2's cno rule reads selectent.
                                                selectent = "POLY";
                                                BlockTableRecord btr2 = (BlockTableRecord)acTrans1.GetObject(ent.BlockTableRecord, OpenMode.ForRead);
                                                // An attached xref is accepted only when its
                                                // database is loaded and it has extents. In that
                                                // case continue skips the rest of the loop body.
                                                if (btr2.IsFromExternalReference)
                                                {
                                                    Database xdb = btr2.GetXrefDatabase(false);
                                                    if (xdb != null)
                                                    {
                                                        if (acEnt.Bounds.HasValue)
                                                        {
                                                            minp1 = acEnt.Bounds.Value.MinPoint;
                                                            maxp1 = acEnt.Bounds.Value.MaxPoint;
                                                            FilterSelectionSet(ent.Name, addvalue);
                                                            continue;
                                                        }
                                                    }
                                                    Util.InfoMsg("알림", "지원할수 없는 XREF 입니다.블럭으로 변환하고 사용 바랍니다!.");
                                                    return;

                                                }
                                                if (acEnt.Bounds.HasValue)
                                                {
                                                    minp1 = acEnt.Bounds.Value.MinPoint;
                                                    maxp1 = acEnt.Bounds.Value.MaxPoint;
                                                    FilterSelectionSet(ent.Name, addvalue);
                                                }
                                                else
                                                {
                                                    // Without extents, minp1 and maxp1 keep the values
                                                    // left from an earlier pick.
                                                    FilterSelectionSet(ent.Name, addvalue);
                                                }
                                            }
                                            else
                                            {
                                                // Entity types the filter allows that are neither
                                                // Polyline nor BlockReference, such as old-style
                                                // POLYLINE entities, land here and are matched under
                                                // the block name "Name".
                                                minp1 = acEnt.Bounds.Value.MinPoint;
                                                maxp1 = acEnt.Bounds.Value.MaxPoint;
                                                FilterSelectionSet("Name", addvalue);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Runs after the document lock and the transaction are released, using the lists
                // that FilterSelectionSet filled.
                FilterSelectionSet_do("br.name", fcnt);
            }
            catch (System.Exception ex)
            {
                Util.InfoMsg("error apd1=>", ex.Message.ToString());
            }

        }

        /// <summary>
        /// Same flow as apd_1, but before reading the frame it asks for two rectangles on the
        /// sample: one around the sequence number and one around the drawing name. Their corners
        /// are kept as offsets from the sample's min corner, so get_filename can read the same
        /// spots on every other frame.
        /// </summary>
        public void apd_2(string tag)
        {
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;
                using (doc.LockDocument())
                {
                    using (Transaction acTrans1 = db.TransactionManager.StartTransaction())
                    {
                        BlockTable acBlkTbl;
                        acBlkTbl = acTrans1.GetObject(db.BlockTableId,
                                                        ZwSoft.ZwCAD.DatabaseServices.OpenMode.ForWrite)
                                                                as BlockTable;
                        SelectionFilter filter = new SelectionFilter(new[]
                        {
                        new TypedValue((int)DxfCode.Start, "INSERT,POLYLINE,LWPOLYLINE")
                        }
                        );
                        PromptSelectionOptions opts = new PromptSelectionOptions();
                        opts.MessageForAdding = "도면외곽 블럭을  선택 하세요: ";

                        ZwSoft.ZwCAD.EditorInput.PromptSelectionResult res = ed.GetSelection(opts, filter);
                        if (res.Status != PromptStatus.OK)
                        {
                            acTrans1.Dispose();
                            return;
                        }

                        if (res.Status == PromptStatus.OK)
                        {
                            SelectionSet selSet = res.Value;
                            if (selSet.Count != 1)
                            {
                                System.Windows.Forms.MessageBox.Show("도곽 객체를 한개만 선택바랍니다.!");
                                return;
                            }

                            PromptPointOptions PPtOp = new PromptPointOptions("\n순번에 해당하는 위치 시작점: ");
                            PPtOp.AllowNone = false;
                            PromptPointResult PPtRes3 = ed.GetPoint(PPtOp);
                            if (PPtRes3.Status != PromptStatus.OK)
                                return;
                            // The corner prompt below draws a rubber-band box from this point,
                            // which helps the user frame the text.
                            minp11 = PPtRes3.Value;
                            PromptCornerOptions PPtOp2 = new PromptCornerOptions("\n순번에 해당하는 위치 종료점: ", minp11);
                            PromptPointResult PPtRes2 = ed.GetCorner(PPtOp2);
                            if (PPtRes2.Status != PromptStatus.OK)
                                return;
                            maxp11 = PPtRes2.Value;
                            ptsMin11.Add(minp11);
                            ptsMin11.Add(maxp11);
                            //위치값 도면명에 해당하는 영역
                            PPtOp = new PromptPointOptions("\n도면명에 해당하는  위치 시작점: ");
                            PPtOp.AllowNone = false;
                            PPtRes3 = ed.GetPoint(PPtOp);
                            if (PPtRes3.Status != PromptStatus.OK)
                                return;
                            minp11t = PPtRes3.Value;
                            PPtOp2 = new PromptCornerOptions("\n도면명에 해당하는 위치 종료점: ", minp11t);
                            PPtRes2 = ed.GetCorner(PPtOp2);
                            if (PPtRes2.Status != PromptStatus.OK)
                                return;
                            maxp11t = PPtRes2.Value;
                            ptsMin22.Add(minp11);
                            ptsMin22.Add(maxp11);

                            polywid = 0;
                            SelectionSet selSet2 = res.Value;
                            BlockTableRecord btr = (BlockTableRecord)acTrans1.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                    ZwSoft.ZwCAD.DatabaseServices.OpenMode.ForRead);
                            foreach (ZwSoft.ZwCAD.EditorInput.SelectedObject slObj in selSet2)
                            {
                                if (slObj != null)
                                {
                                    ZwSoft.ZwCAD.DatabaseServices.Entity acEnt = acTrans1.GetObject(slObj.ObjectId, OpenMode.ForRead) as ZwSoft.ZwCAD.DatabaseServices.Entity;
                                    orientSelect = GetOrient(acEnt);
                                    if (acEnt != null)
                                    {
                                        Polyline mPoly = acEnt as Polyline;
                                        if (mPoly != null)
                                        {
                                            selectent = "POLY";
                                            polyLayer = mPoly.Layer;
                                            lineWeight = mPoly.LineWeight;
                                            colorindex = mPoly.ColorIndex;
                                            minp1 = acEnt.Bounds.Value.MinPoint;
                                            maxp1 = acEnt.Bounds.Value.MaxPoint;
                                            // Offsets are taken from the raw bounds min corner.
                                            // Example: bounds min (1000,2000) and a number box
                                            // from (1100,2020) to (1600,2060) give X21 100, Y21
                                            // 20, X31 600 and Y31 60.
                                            X21 = minp11.X - minp1.X;
                                            Y21 = minp11.Y - minp1.Y;
                                            X31 = maxp11.X - minp1.X;
                                            Y31 = maxp11.Y - minp1.Y;
                                            X21t = minp11t.X - minp1.X;
                                            Y21t = minp11t.Y - minp1.Y;
                                            X31t = maxp11t.X - minp1.X;
                                            Y31t = maxp11t.Y - minp1.Y;

                                            double mPolyLength = 0.0;
                                            get_PolyWidth(mPoly, ref minp1, ref maxp1);
                                            mPolyLength = maxp1.X - minp1.X;
                                            polywid = Convert.ToInt32(mPolyLength);
                                            FilterSelectionSet("POLY_" + mPolyLength.ToString(), addvalue);
                                        }
                                        else
                                        {
                                            BlockReference ent = acEnt as BlockReference;
                                            angleOri = ent != null ? ent.Rotation : angleOri;
                                            if (ent != null)
                                            {
                                                // This is the only place selectent becomes "INSERT",
                                                // which makes get_filename use the INSERT text
                                                // lookup for rotated frames.
                                                selectent = "INSERT";
                                                blockname = ent.Name;
                                                BlockTableRecord btr2 = (BlockTableRecord)acTrans1.GetObject(ent.BlockTableRecord, OpenMode.ForRead);
                                                if (btr2.IsFromExternalReference)
                                                {
                                                    Database xdb = btr2.GetXrefDatabase(false);
                                                    if (xdb != null)
                                                    {
                                                        if (acEnt.Bounds.HasValue)
                                                        {
                                                            minp1 = acEnt.Bounds.Value.MinPoint;
                                                            maxp1 = acEnt.Bounds.Value.MaxPoint;
                                                            X21 = minp11.X - minp1.X;
                                                            Y21 = minp11.Y - minp1.Y;
                                                            X31 = maxp11.X - minp1.X;
                                                            Y31 = maxp11.Y - minp1.Y;
                                                            X21t = minp11t.X - minp1.X;
                                                            Y21t = minp11t.Y - minp1.Y;
                                                            X31t = maxp11t.X - minp1.X;
                                                            Y31t = maxp11t.Y - minp1.Y;
                                                            FilterSelectionSet(ent.Name, addvalue);
                                                            continue;
                                                        }
                                                    }
                                                    Util.InfoMsg("알림", "지원할수 없는 XREF 입니다.블럭으로 변환하고 사용 바랍니다!.");
                                                    return;

                                                }
                                                if (acEnt.Bounds.HasValue)
                                                {
                                                    minp1 = acEnt.Bounds.Value.MinPoint;
                                                    maxp1 = acEnt.Bounds.Value.MaxPoint;
                                                    X21 = minp11.X - minp1.X;
                                                    Y21 = minp11.Y - minp1.Y;
                                                    X31 = maxp11.X - minp1.X;
                                                    Y31 = maxp11.Y - minp1.Y;
                                                    X21t = minp11t.X - minp1.X;
                                                    Y21t = minp11t.Y - minp1.Y;
                                                    X31t = maxp11t.X - minp1.X;
                                                    Y31t = maxp11t.Y - minp1.Y;
                                                    FilterSelectionSet(ent.Name, addvalue);
                                                }
                                                else
                                                {
                                                    FilterSelectionSet(ent.Name, addvalue);
                                                }
                                            }
                                            else
                                            {
                                                // Other entity types still record the offsets, so
                                                // cno "2" can read their text as well.
                                                minp1 = acEnt.Bounds.Value.MinPoint;
                                                maxp1 = acEnt.Bounds.Value.MaxPoint;
                                                X21 = minp11.X - minp1.X;
                                                Y21 = minp11.Y - minp1.Y;
                                                X31 = maxp11.X - minp1.X;
                                                Y31 = maxp11.Y - minp1.Y;
                                                X21t = minp11t.X - minp1.X;
                                                Y21t = minp11t.Y - minp1.Y;
                                                X31t = maxp11t.X - minp1.X;
                                                Y31t = maxp11t.Y - minp1.Y;
                                                FilterSelectionSet("Name", addvalue);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                FilterSelectionSet_do("br.name", fcnt);
            }
            catch (System.Exception ex)
            {
                Util.InfoMsg("error apd2=>", ex.Message.ToString());
            }

        }
        /// <summary>
        /// Returns "P" when the entity's extents are taller than wide, and "L" otherwise, including
        /// for square extents and a null entity. Example: extents 297 wide and 420 high give "P".
        /// </summary>
        public string GetOrient(Entity acEnt)
        {
            string orient = "L";
            if (acEnt != null)
            {
                ZwSoft.ZwCAD.Geometry.Point3d minp1 = acEnt.Bounds.Value.MinPoint;
                ZwSoft.ZwCAD.Geometry.Point3d maxp1 = acEnt.Bounds.Value.MaxPoint;
                double lx = maxp1.X - minp1.X;
                double ly = maxp1.Y - minp1.Y;
                if (ly > lx)
                    orient = "P";
            }
            return orient;
        }

        /// <summary>
        /// Rounds X and Y to whole numbers and drops Z, so the min corners stored in ptsMin compare
        /// equal in Distinct and in get_arrayindex. Convert.ToInt32 rounds halves to even: 12.5
        /// becomes 12 and 13.5 becomes 14.
        /// </summary>
        public Point3d ConPoint3d(Point3d pt)
        {
            return (new Point3d(Convert.ToInt32(pt.X), Convert.ToInt32(pt.Y), 0));

        }

        /// <summary>
        /// Asks for a region, selects candidate frames inside it, and appends one entry to each of
        /// the five parallel lists for every frame it accepts. It must run after apd_1 or apd_2,
        /// which set polywid, polyLayer, colorindex, lineWeight and orientSelect. The addvalue
        /// argument is replaced by padskip1.
        /// </summary>
        public void FilterSelectionSet(string bname, int addvalue)
        {

            try
            {
                string ss = "";
                // The prompt prefix depends on the second work flag, "0", "1" or "2". Any other
                // value leaves the prefix empty.
                string[] fc = work.Split(new string[] { "_" }, System.StringSplitOptions.None);
                if (fc[1].Equals("0"))
                {
                    ss = "분리할 ";
                }
                if (fc[1].Equals("1"))
                {
                    ss = "PDF ";
                }
                if (fc[1].Equals("2"))
                {
                    ss = "출력할 ";
                }
                string msg = "\n" + ss + "영역의 시작점";
                string msg2 = "\n" + ss + "영역의 종료점";


                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;
                ZwSoft.ZwCAD.EditorInput.PromptPointOptions PPtOp = new ZwSoft.ZwCAD.EditorInput.PromptPointOptions(msg);

                PPtOp.AllowNone = false;
                ZwSoft.ZwCAD.EditorInput.PromptPointResult PPtRes3 = ed.GetPoint(PPtOp);
                if (PPtRes3.Status != PromptStatus.OK)
                    return;
                Point3d PPtRes32 = PPtRes3.Value;
                PromptCornerOptions PPtOp2 = new PromptCornerOptions(msg2, PPtRes32);
                PromptPointResult PPtRes2 = ed.GetCorner(PPtOp2);
                if (PPtRes2.Status != PromptStatus.OK)
                    return;
                Point3d PPtRes22 = PPtRes2.Value;
                Point3d minp = new Point3d(0, 0, 0);
                Point3d maxp = new Point3d(0, 0, 0);
                // UtilP.Convert_MinMax turns the two picked corners into the minp and maxp used by
                // the searches below.
                UtilP.Convert_MinMax(PPtRes32, PPtRes22, 1, ref minp, ref maxp);

                // The pad only affects the polygon searches in the else branch.
                addvalue = padskip1;
                PromptSelectionResult pres2 = null;
                filtername = "";
                if (filtermethod.Equals("WI"))
                {
                    // Polylines wider than 100 are matched by layer alone. Narrower polylines and
                    // block frames are matched by block name, with every INSERT in the window as a
                    // fallback.
                    if (polywid > 100)
                    {
                        var filterList = new[]
                        {
                                new TypedValue((int)DxfCode.Start,"POLYLINE,LWPOLYLINE"),
                                new TypedValue((int)DxfCode.LayerName,polyLayer)
                        };
                        SelectionFilter filter1 = new SelectionFilter(filterList);
                        pres2 = ed.SelectWindow(minp, maxp, filter1);
                    }
                    else
                    {
                        var filterList = new[]
                                {
                                new TypedValue((int)DxfCode.Start,"INSERT,POLYLINE,LWPOLYLINE"),
                                new TypedValue((int)DxfCode.BlockName,bname)
                                };
                        SelectionFilter filter1 = new SelectionFilter(filterList);
                        pres2 = ed.SelectWindow(minp, maxp, filter1);
                        if (pres2.Status != PromptStatus.OK)
                        {
                            var filterList2 = new[]
                            {
                                new TypedValue((int)DxfCode.Start,"INSERT")
                            };
                            SelectionFilter filter2 = new SelectionFilter(filterList2);
                            pres2 = ed.SelectWindow(minp, maxp, filter2);
                            // The fallback is marked so that block references without extents are
                            // not taken in the loop below.
                            filtername = "WI_INSERT";
                        }
                    }

                }
                else
                {
                    if (polywid > 100)
                    {
                        var filterList = new[]
                        {
                                new TypedValue((int)DxfCode.Start,"POLYLINE,LWPOLYLINE"),
                                new TypedValue((int)DxfCode.LayerName,polyLayer)
                        };
                        SelectionFilter filter1 = new SelectionFilter(filterList);
                        // The polygon runs clockwise from the top-left, enlarged by the pad.
                        // Example: pad 10 and window (0,0)-(420,297) give (-10,307), (430,307),
                        // (430,-10) and (-10,-10).
                        Point3d minp2 = new Point3d(minp.X - addvalue, maxp.Y + addvalue, 0);
                        Point3d maxp2 = new Point3d(maxp.X + addvalue, maxp.Y + addvalue, 0);
                        Point3d minp3 = new Point3d(maxp.X + addvalue, minp.Y - addvalue, 0);
                        Point3d maxp3 = new Point3d(minp.X - addvalue, minp.Y - addvalue, 0);
                        Point3dCollection acPts3 = new Point3dCollection();
                        acPts3.Add(minp2);
                        acPts3.Add(maxp2);
                        acPts3.Add(minp3);
                        acPts3.Add(maxp3);
                        pres2 = ed.SelectWindowPolygon(acPts3, filter1);
                    }
                    else
                    {
                        var filterList = new[]
                                {
                                new TypedValue((int)DxfCode.Start,"INSERT,POLYLINE,LWPOLYLINE"),
                                new TypedValue((int)DxfCode.BlockName,bname)
                                };
                        SelectionFilter filter1 = new SelectionFilter(filterList);
                        Point3d minp2 = new Point3d(minp.X - addvalue, maxp.Y + addvalue, 0);
                        Point3d maxp2 = new Point3d(maxp.X + addvalue, maxp.Y + addvalue, 0);
                        Point3d minp3 = new Point3d(maxp.X + addvalue, minp.Y - addvalue, 0);
                        Point3d maxp3 = new Point3d(minp.X - addvalue, minp.Y - addvalue, 0);
                        Point3dCollection acPts3 = new Point3dCollection();
                        acPts3.Add(minp2);
                        acPts3.Add(maxp2);
                        acPts3.Add(minp3);
                        acPts3.Add(maxp3);
                        pres2 = ed.SelectWindowPolygon(acPts3, filter1);
                        if (pres2.Status != PromptStatus.OK)
                        {
                            var filterList2 = new[]
                            {
                                new TypedValue((int)DxfCode.Start,"INSERT")
                            };
                            SelectionFilter filter2 = new SelectionFilter(filterList2);
                            pres2 = ed.SelectWindowPolygon(acPts3, filter2);
                            filtername = "WI_INSERT";
                        }
                    }
                }

                if (pres2.Status == PromptStatus.OK)
                {
                    int cnt = pres2.Value.GetObjectIds().Count();
                    using (doc.LockDocument())
                    {
                        using (Transaction acTrans1 = db.TransactionManager.StartTransaction())
                        {
                            Polyline polytemp = null;
                            //폼 로딩
                            form1 = new FmProgress();
                            form1.SetProgressValue_title("1.준비 작업중..");
                            form1.maxr = cnt;
                            form1.Show();
                            form1.InitProgressBar1(1, "");
                            int no = 0;
                            foreach (ZwSoft.ZwCAD.DatabaseServices.ObjectId acObjId in pres2.Value.GetObjectIds())
                            {
                                no++;
                                form1.InitProgressBar1(no, no.ToString() + " / " + cnt.ToString());

                                // Each object is opened ForWrite because set_PolyLayer changes the
                                // matching polylines.
                                Entity acEnt = acTrans1.GetObject(acObjId, OpenMode.ForWrite) as Entity;
                                polytemp = acEnt as Polyline;
                                if (polytemp != null)
                                {
                                    Point3d minp0 = acEnt.Bounds.Value.MinPoint;
                                    Point3d maxp0 = acEnt.Bounds.Value.MaxPoint;
                                    // The width recorded is the rounded width of the raw bounds,
                                    // taken before get_PolyWidth. get_PolyWidth changes minp0 and
                                    // maxp0 only for polylines longer than 10.
                                    double mPolyLength = Convert.ToInt32(maxp0.X - minp0.X);
                                    get_PolyWidth(polytemp, ref minp0, ref maxp0);
                                    // Only polylines drawn with the sample's color and line weight
                                    // count as frames. Others in the window are skipped, even when
                                    // they are on the same layer.
                                    if (polytemp.ColorIndex == colorindex && polytemp.LineWeight == lineWeight)
                                    {
                                        set_PolyLayer(db, polytemp);
                                        // Only the min corner is rounded, because frames are
                                        // looked up by it in get_arrayindex.
                                        ptsMin.Add(ConPoint3d(minp0));
                                        ptsMax.Add(maxp0);
                                        // Scale "0" makes FilterSelectionSet_do derive the scale
                                        // from the width.
                                        ptsScale.Add("0");
                                        ptsWidth.Add(Convert.ToInt32(mPolyLength).ToString());
                                        ptsAng.Add(0);
                                    }
                                }
                                else
                                {
                                    if (acEnt.Bounds.HasValue)
                                    {
                                        Point3d minp0 = acEnt.Bounds.Value.MinPoint;
                                        Point3d maxp0 = acEnt.Bounds.Value.MaxPoint;
                                        double mPolyLength = maxp0.X - minp0.X;
                                        BlockReference ent = (BlockReference)acEnt;
                                        if (ent != null)
                                        {
                                            if (acEnt.Bounds.HasValue)
                                            {
                                                // Only blocks with the requested name are kept, so
                                                // in the INSERT fallback any other blocks in the
                                                // window are dropped here.
                                                if (ent.Name.Equals(bname))
                                                {
                                                    ptsMin.Add(ConPoint3d(minp0));
                                                    ptsMax.Add(maxp0);
                                                    // Math.Truncate keeps the whole part, so an X scale
                                                    // of 50.7 is stored as "50".
                                                    ptsScale.Add(Math.Truncate(ent.ScaleFactors.X).ToString());
                                                    ptsWidth.Add(Convert.ToInt32(mPolyLength).ToString());
                                                    ptsAng.Add(ent.Rotation);
                                                }
                                            }
                                            else
                                            {
                                                get_ExplodeEntities_width(doc, db, ed, acTrans1, ent, ref minp0, ref maxp0);
                                                ptsMin.Add(ConPoint3d(minp0));
                                                ptsMax.Add(maxp0);
                                                mPolyLength = maxp0.X - minp0.X;
                                                ptsScale.Add(Math.Truncate(ent.ScaleFactors.X).ToString());
                                                ptsWidth.Add(Convert.ToInt32(mPolyLength).ToString());
                                                if (ent == null)
                                                {
                                                    ptsAng.Add(0);
                                                }
                                            }
                                        }



                                    }
                                    else
                                    {
                                        BlockReference ent = (BlockReference)acEnt;
                                        // A block reference without extents is kept only when the
                                        // first filter matched and its orientation equals the
                                        // sample's. Its size then comes from the widest polyline
                                        // that get_ExplodeEntities_width finds.
                                        if (ent != null && filtername.Equals("") && orientSelect.Equals(GetOrient(acEnt)))
                                        {


                                            BlockTableRecord btr2 = (BlockTableRecord)acTrans1.GetObject(ent.BlockTableRecord, OpenMode.ForRead);
                                            // minp1 and maxp1 start at the first picked corner and
                                            // keep that value when no polyline longer than 10 is
                                            // found inside the block.
                                            Point3d minp1 = PPtRes3.Value;
                                            Point3d maxp1 = PPtRes3.Value;
                                            if (btr2.IsFromExternalReference)
                                            {
                                                Util.InfoMsg("알림", "XREF는 지원하지 않습니다.블럭으로 변환하고 사용 바랍니다!.");
                                                form1.Close();
                                                return;
                                            }
                                            double mPolyLength = 0.0;
                                            get_ExplodeEntities_width(doc, db, ed, acTrans1, ent, ref minp1, ref maxp1);
                                            ptsMin.Add(ConPoint3d(minp1));
                                            ptsMax.Add(maxp1);
                                            mPolyLength = maxp1.X - minp1.X;
                                            ptsScale.Add(Math.Truncate(ent.ScaleFactors.X).ToString());
                                            ptsWidth.Add(Convert.ToInt32(mPolyLength).ToString());
                                            ptsAng.Add(ent.Rotation);
                                        }
                                    }
                                }
                            }
                            // This branch runs only when the device name is literally "1", for the
                            // last polyline seen. The transaction is committed either way, so the
                            // frames that set_PolyLayer moved stay on DEFPOINTS.
                            if (plotname.Equals("1"))
                            {
                                if (polytemp != null)
                                {
                                    polytemp.UpgradeOpen();
                                    polytemp.Layer = "DEFPOINTS";
                                    polytemp.Visible = true;
                                }
                            }
                            // Committing keeps the DEFPOINTS layer changes made through
                            // set_PolyLayer.
                            acTrans1.Commit();
                            form1.Close();
                        }
                    }

                }
                else
                {
                    // Reached when the window held no candidate frame, so the lists stay as they
                    // were.
                    UtilP.InfoMsg("error", "자료 없음 1");
                }
            }
            catch (System.Exception ex)
            {
                form1.Close();
                Util.InfoMsg("error FilterSelectionSet=>", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Returns how many 420-unit widths are needed to cover the entity's width, rounded up, as
        /// text. The papersize argument does not affect the result. Example: a width of 1000 gives
        /// 1000/420 = 2.38, so "3".
        /// </summary>
        public string get_Width_SCALE(Entity acEnt, string papersize)
        {
            ZwSoft.ZwCAD.Geometry.Point3d minp1 = acEnt.Bounds.Value.MinPoint;
            ZwSoft.ZwCAD.Geometry.Point3d maxp1 = acEnt.Bounds.Value.MaxPoint;
            int lx;
            lx = Convert.ToInt32(Math.Ceiling((maxp1.X - minp1.X) / 420 * 1));
            return lx.ToString();
        }

        /// <summary>
        /// Exports every distinct frame collected in ptsMin. Depending on the work flags, it writes
        /// each frame as its own DWG, queues a PDF or a print through lisp, or does several of
        /// these. File names come from get_filename, whose rule is set by cno, and the fcnt
        /// argument is what that function reads.
        /// </summary>
        public void FilterSelectionSet_do(string bname, string fcnt)
        {
            // Returns ptsMax[index] with Z set to 0, or the origin when index is past the end of
            // the list.
            Point3d get_maxarray(int index)
            {
                int cnt = 0;
                Point3d rtn = new Point3d(0, 0, 0);
                foreach (Point3d pnt in ptsMax.ToList())
                {
                    if (cnt == index)
                    {
                        rtn = new Point3d(pnt.X, pnt.Y, 0);
                        break;
                    }
                    cnt++;
                }
                return rtn;
            }
            // Derives the plot scale as the frame's longer side divided by the paper's long side
            // in millimetres: 285 for A4, 420 for A3, 594 for A2 and 841 for A1, rounded to 4
            // places. Both sides are rounded to integers first, and square frames use the height.
            // Example: an 8400 by 5940 frame on A3 gives 8400/420 = 20. Paper names matching none
            // of these give 0.
            double get_asch(int maxi)
            {
                double lx = Math.Abs(Convert.ToInt32(ptsMin[maxi].X - ptsMax[maxi].X));
                double ly = Math.Abs(Convert.ToInt32(ptsMin[maxi].Y - ptsMax[maxi].Y));
                double asch = 0;
                if (ly >= lx)
                {
                    if (papersize.Contains("A4"))
                    {
                        asch = (Math.Round(ly / 285, 4));
                    }
                    else if (papersize.Contains("A3"))
                    {
                        asch = (Math.Round(ly / 420, 4));
                    }
                    else if (papersize.Contains("A2"))
                    {
                        asch = (Math.Round(ly / 594, 4));
                    }
                    else if (papersize.Contains("A1"))
                    {
                        asch = (Math.Round(ly / 841, 4));
                    }
                }
                else
                {
                    if (papersize.Contains("A4"))
                    {
                        asch = (Math.Round(lx / 285, 4));
                    }
                    else if (papersize.Contains("A3"))
                    {
                        asch = (Math.Round(lx / 420, 4));
                    }
                    else if (papersize.Contains("A2"))
                    {
                        asch = (Math.Round(lx / 594, 4));
                    }
                    else if (papersize.Contains("A1"))
                    {
                        asch = (Math.Round(lx / 841, 4));
                    }

                }
                return asch;
            }

            try
            {


                string filenm1 = "";
                string filenm2 = "";


                List<string> dwfFiles = new List<string>();
                dwfFiles.Clear();
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;

                // The flags are [0] DWG, [1] PDF and [2] print. A work value with fewer than three
                // parts makes the indexing below throw into the catch.
                string[] selstr = work.Split(new string[] { "_" }, StringSplitOptions.None);
                string filename = "";
                int seq = 1;
                // A snapshot of ptsMin. Indices found in it line up with ptsMax, ptsScale, ptsWidth
                // and ptsAng, which are never de-duplicated.
                List<Point3d> ptsMin2 = new List<Point3d>(ptsMin);
                string orient = "L";
                double ang = 0;
                // Returns the first index whose point equals px and py exactly, or 0 when none
                // does. Exact equality works because the points being searched for come from
                // ptsMin itself.
                int get_arrayindex(double px, double py)
                {
                    int cnt = 0;
                    int rtn = 0;
                    foreach (Point3d pnt in ptsMin2)
                    {
                        if (pnt.X == px && pnt.Y == py)
                        {
                            rtn = cnt;
                            break;
                        }
                        cnt++;
                    }
                    return rtn;
                }
                // Builds the DWG path for one frame by the cno rule. The PDF path is later derived
                // from it. An empty result means the frame gets no file, because callers check the
                // length.
                string get_filename(Point3d minp1_, Point3d maxp1_, int cnt_)
                {
                    if (cno.Equals("1"))
                    {
                        // Example: fcnt "5" and cnt_ 2 give tno "7" before padding. A non-numeric
                        // fcnt makes Convert.ToInt32 throw, and the outer catch reports it.
                        string tno = (Convert.ToInt32(fcnt) + cnt_).ToString();
                        //결과값 ======
                        filename = folder + "dwg\\" + fname + " " + Util.PaddingLeftByZero(tno, 3) + ".dwg";
                    }
                    else if (cno.Equals("0"))
                    {
                        // filenm1 and filenm2 are filled from layer text in the main loop just
                        // before this call. When both are empty, the user is told and no file is
                        // written.
                        if (filenm1.Length >= 1 || filenm2.Length >= 1)
                        {
                            if (fcnt.Length > 0)
                            {
                                filename = folder + "dwg\\" + fcnt + " " + filenm1 + " " + filenm2 + ".dwg";
                            }
                            else
                            {
                                filename = folder + "dwg\\" + filenm1 + " " + filenm2 + ".dwg";
                            }
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("파일명을 만들수 없습니다.\n레이어명을 다시 확인 바랍니다.");
                            return "";
                        }
                    }
                    else if (cno.Equals("2"))
                    {
                        // For cno "2", both name parts are read again for every frame from the
                        // text at the stored offsets.
                        filename = "";
                        filenm1 = "";
                        filenm2 = "";
                        export_gettext ee = new export_gettext(doc, db, ed, orient, 1);
                        // When the frame has the sample's orientation, the offsets are read
                        // directly. Otherwise the rotated lookups receive an angle.
                        if (orientSelect.Equals(orient))
                        {
                            ee.textcount = 1;
                            filenm1 = ee.GetText_Area_pos_read2(minp1, maxp1, minp1_, maxp1_, X21, Y21, X31, Y31, 1);
                            ee.textcount = 2;
                            filenm2 = ee.GetText_Area_pos_read2(minp1, maxp1, minp1_, maxp1_, X21t, Y21t, X31t, Y31t, 1);
                        }
                        else
                        {
                            // angle becomes 270 only when Util.RadianToDegree gives exactly 270
                            // for the sample's rotation and 0 for this frame's. Every other pair
                            // keeps 90.
                            int angle = 90;
                            double angle0 = Util.RadianToDegree(angleOri);
                            double angle2 = Util.RadianToDegree(ang);
                            if (angle0 == 0 && angle2 == 270)
                            {
                                angle = 90;
                            }
                            else if (angle0 == 270 && angle2 == 0)
                            {
                                angle = 270;
                            }
                            double ang1_ = Util.RadianToDegree(ang);

                            if (selectent.Equals("INSERT"))
                            {
                                ee.textcount = 1;
                                filenm1 = ee.GetText_Area_pos_read_Portate_INSERT(minp1, maxp1, minp1_, maxp1_, X21, Y21, X31, Y31, 1, blockname, textlayer, angle);
                                ee.textcount = 2;
                                filenm2 = ee.GetText_Area_pos_read_Portate_INSERT(minp1, maxp1, minp1_, maxp1_, X21t, Y21t, X31t, Y31t, 1, blockname, textlayer, angle);
                            }
                            else
                            {
                                // For a polyline sample the angle depends only on the two
                                // orientations: a landscape sample with a portrait frame gives 90,
                                // and any other mismatch gives 270.
                                if (orientSelect.Equals("L") && orient.Equals("P"))
                                {
                                    angle = 90;
                                }
                                else
                                {
                                    angle = 270;
                                }
                                ee.textcount = 1;
                                filenm1 = ee.GetText_Area_pos_read_Portate_POLY(minp1, maxp1, minp1_, maxp1_, X21, Y21, X31, Y31, 1, lineWeight, textlayer, angle, polyLayer, colorindex);
                                ee.textcount = 2;
                                filenm2 = ee.GetText_Area_pos_read_Portate_POLY(minp1, maxp1, minp1_, maxp1_, X21t, Y21t, X31t, Y31t, 1, lineWeight, textlayer, angle, polyLayer, colorindex);
                            }
                        }
                        // When neither text is found, filename stays "" and the frame is skipped.
                        if (filenm1.Length >= 1 || filenm2.Length >= 1)
                        {
                            filename = folder + "dwg\\" + filenm1 + " " + filenm2 + ".dwg";
                        }
                        else
                        {
                            return filename;
                        }
                    }
                    // Any other cno value leaves filename as the value it last held in this run.
                    return filename;
                }
                // Collects everything within padskip2 of the frame and writes it to the frame's
                // DWG through draw.JWBlock_do. The scale text goes into scales in step with
                // dwfFiles. Names of two characters or fewer are skipped.
                void do_wblock(string brname, ZwSoft.ZwCAD.Geometry.Point3d minp1__, ZwSoft.ZwCAD.Geometry.Point3d maxp1__, int cnt_, string Scale_)
                {
                    PromptSelectionResult pres2 = execFilter_block(brname, minp1__, maxp1__, padskip2);
                    using (Transaction acTrans1 = db.TransactionManager.StartTransaction())
                    {
                        if (pres2.Status == PromptStatus.OK)
                        {
                            filename = get_filename(minp1__, maxp1__, cnt_);
                            if (filename.Length > 2)
                            {
                                //dwg파일명 -> WBLOCK
                                draw.JWBlock_do(pres2, filename, "left");
                                dwfFiles.Add(filename);
                                //PDF 준비
                                scales.Add(Scale_);
                            }
                        }
                    }
                }

                // Both lists start empty, so dwfFiles and scales hold only the files written in
                // this run.
                scales.Clear();
                dwfFiles.Clear();

                if (ptsMin.Count > 0)
                {
                    seq = 0;
                    lisp.okcnt = 0;
                    lisp.maxcnt = ptsMin.Count;
                    // The current layout name goes to lisp and, if PLOT5 runs, to f1.layout_name.
                    layoutName = LayoutManager.Current.CurrentLayout;
                    lisp.layout_name = layoutName;
                    // Duplicate rounded min corners collapse to one entry, so two frames at the
                    // same spot are exported once. ptsMin keeps every frame, in step with ptsMax.
                    List<Point3d> ptsMinDistinct = ptsMin.Distinct().ToList();

                    form1 = new FmProgress();
                    form1.maxr = ptsMinDistinct.Count;
                    form1.SetProgressValue_title("");
                    // Each active job sets the title in turn, so the title of the last active job
                    // is the one shown.
                    if (selstr[0].Equals("1"))
                    {
                        form1.SetProgressValue_title("2.DWG 분리중..");
                        form1.Show();
                    }
                    if (selstr[1].Equals("1"))
                    {
                        form1.SetProgressValue_title("2.PDF 준비작업중..");
                        form1.Show();
                    }
                    if (selstr[2].Equals("1"))
                    {
                        form1.SetProgressValue_title("2.프린트 준비작업중..");
                        form1.Show();
                    }


                    form1.InitProgressBar1(1, "");
                    // Frames run from the top row down and from left to right within a row.
                    // Example: min corners (0,1000), (500,1000) and (0,0) are taken in that order.
                    foreach (Point3d pter in ptsMinDistinct.OrderByDescending(p => p.Y).ThenBy(p => p.X))
                    {
                        lisp.okcnt = seq;

                        // kk indexes the first stored frame with this min corner. ptsMax, ptsAng,
                        // ptsScale and ptsWidth are all read at that same index.
                        int kk = get_arrayindex(pter.X, pter.Y);
                        Point3d minp = new Point3d(pter.X, pter.Y, 0);
                        Point3d maxp = get_maxarray(kk);
                        ed.ZoomWindow20(pter, maxp);
                        double lx = Math.Abs(Convert.ToInt32(ptsMin[kk].X - ptsMax[kk].X));
                        double ly = Math.Abs(Convert.ToInt32(ptsMin[kk].Y - ptsMax[kk].Y));
                        ang = ptsAng[kk];
                        orient = "L";
                        if (ly > lx)
                        {
                            orient = "P";
                        }
                        // For cno "0", the name parts come from text inside this frame on the two
                        // dialog layers: layer_cnt gives the first part and layer_nm the second.
                        if (cno.Equals("0"))
                        {
                            export_gettext ee = new export_gettext(doc, db, ed, orient, 1);
                            ee.orient = orient;
                            filenm1 = ee.get_Layer_text(minp, maxp, layer_cnt).Trim();
                            ee.textcount = 2;
                            filenm2 = ee.get_Layer_text(minp, maxp, layer_nm).Trim();
                        }


                        if (selstr[0].Equals("1"))
                        {
                            form1.InitProgressBar1(seq + 1, (seq + 1).ToString() + " / " + ptsMinDistinct.Count.ToString());
                            form1.Update();
                            // Block frames scaled above 1 use their own scale. Polylines ("0") and
                            // blocks at scale 1 use the width over 420, rounded up. For example, a
                            // width of 8400 gives "20" and a width of 500 gives "2".
                            if (Convert.ToInt32(ptsScale[kk]) > 1)
                            {
                                do_wblock("br.Name", pter, maxp, seq, ptsScale[kk]);
                            }
                            else
                            {
                                String asc = Convert.ToInt32(Math.Ceiling(Convert.ToInt32(ptsWidth[kk]) / 420d)).ToString();
                                do_wblock("br.Name", pter, maxp, seq, asc);
                            }

                        }

                        if (selstr[1].Equals("1"))
                        {
                            form1.InitProgressBar1(seq + 1, (seq + 1).ToString() + " / " + ptsMinDistinct.Count.ToString());
                            form1.Update();

                            //PDF 준비
                            filename = get_filename(pter, maxp, seq);

                            if (filename.Length > 1)
                            {
                                // The "dwg" subfolder and the extension become "pdf"; the rest of the
                                // path is kept. Commas become spaces in the PDF name.
                                filename = folder + "pdf\\" + filename.Substring((folder + "dwg\\").Length);
                                filename = filename.Substring(0, filename.Length - ".dwg".Length) + ".pdf";
                                filename = filename.Replace(",", " ");
                                // Waits until no plot is running, checking up to 2000 times with
                                // 500 ms pauses, about 1000 seconds in all. If the plotter stays
                                // busy that long, this frame gets no PDF.
                                for (int i = 0; i < 2000; i++)
                                {
                                    if (PlotFactory.ProcessPlotState == ProcessPlotState.NotPlotting)
                                    {
                                        // The corners go to lisp as "x,y" text written in the
                                        // current culture's number format.
                                        string pter0 = pter.X.ToString() + "," + pter.Y.ToString();
                                        double asch = 0;
                                        string maxp0 = maxp.X.ToString() + "," + maxp.Y.ToString();
                                        asch = get_asch(kk);
                                        if (zoom.Equals("1"))
                                        {
                                            lisp.OpenPDF_do(filename, pter0, maxp0, conMargin(asch), "FIT", plotname, papersize, stylectb, orient, ptsAng[kk].ToString());
                                        }
                                        else
                                        {
                                            // Example: asch 20 and margin 5 give the scale text
                                            // "1=21.00".
                                            lisp.OpenPDF_do(filename, pter0, maxp0, conMargin(asch), "1=" + conMargin(asch), plotname, papersize, stylectb, orient, ptsAng[kk].ToString());
                                        }
                                        pdfFiles.Add(filename);
                                        break;
                                    }
                                    UtilP.DelaySystem(500);
                                }
                            }
                            // After the last frame, lisp.OpenPDF_do_Last3 runs even if that frame
                            // produced no file name.
                            if (seq == ptsMinDistinct.Count - 1)
                            {
                                lisp.OpenPDF_do_Last3();
                            }
                        }

                        // Printing reuses whatever path filename last held from get_filename in
                        // this or an earlier iteration. No path is built here.
                        if (selstr[2].Equals("1"))
                        {
                            lx = Math.Abs(Convert.ToInt32(ptsMin[kk].X - ptsMax[kk].X));
                            ly = Math.Abs(Convert.ToInt32(ptsMin[kk].Y - ptsMax[kk].Y));
                            orient = "L";
                            if (ly > lx)
                            {
                                orient = "P";
                            }

                            // Same wait as for the PDF. A print is skipped if the plotter stays
                            // busy through all 2000 checks.
                            for (int i = 0; i < 2000; i++)
                            {
                                if (PlotFactory.ProcessPlotState == ProcessPlotState.NotPlotting)
                                {
                                    string pter1 = pter.X.ToString() + "," + pter.Y.ToString();
                                    double asch = 0;
                                    string maxp1 = maxp.X.ToString() + "," + maxp.Y.ToString();
                                    asch = get_asch(kk);
                                    if (zoom.Equals("0"))
                                    {
                                        lisp.OpenPrint_do(filename, pter1, maxp1, conMargin(asch), "1=" + conMargin(asch), plotname, papersize, stylectb, orient, ptsAng[kk].ToString());
                                    }
                                    else
                                    {
                                        lisp.OpenPrint_do(filename, pter1, maxp1, conMargin(asch), "FIT", plotname, papersize, stylectb, orient, ptsAng[kk].ToString());
                                    }
                                    break;
                                }
                                UtilP.DelaySystem(500);
                            }

                        }

                        seq++;
                    }
                    // When DWG export is on, the PLOT5 step is skipped even if PDF or print is
                    // also on.
                    if (selstr[0].Equals("1"))
                    {
                        form1.Close();
                    }
                    else
                    {
                        form1.Close();
                        if (selectplot.Equals("API"))
                        {
                            form1.Close();
                            // PLOT5 receives the previews collected by lisp and the original media
                            // name. If both PDF and print are on, IsPrint ends up false.
                            PLOT5 f1 = new PLOT5();
                            f1.pdfPreview = lisp.pdfPreview;
                            f1.devname = plotname;
                            f1.media_name = papersizeori;
                            f1.layout_name = layoutName;
                            if (selstr[2].Equals("1"))
                            {
                                f1.IsPrint = true;
                            }
                            if (selstr[1].Equals("1"))
                            {
                                f1.IsPrint = false;
                            }
                            f1.stylecb = stylectb;
                            f1.MPLOT5();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                form1.Close();
                Util.InfoMsg("error FilterSelectionSet_do=>", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Pauses through Util.DelaySystem(1000) before awaiting task. The task's bool result is
        /// discarded.
        /// </summary>
        private async Task AwaitAndProcessAsync(Task<bool> task)
        {
            Util.DelaySystem(1000);
            await task;
        }

        /// <summary>
        /// Blocks until every path in pdfFiles exists on disk, checking once per pass. ok becomes
        /// true only when okcnt reaches the list count during a pass, and the one-second pause also
        /// runs after the pass that succeeds.
        /// </summary>
        public bool PDF_DELAY(string filename)
        {
            bool ok = false;
            while (!ok)
            {
                int okcnt = 0;
                for (int i = 0; i < pdfFiles.Count; i++)
                {
                    // 파일이 아직 생성 중이라면 ok를 false로 설정
                    if (!File.Exists(pdfFiles[i]))
                    {
                        ok = false;
                    }
                    else
                    {
                        okcnt++;
                    }
                    if (okcnt == pdfFiles.Count)
                    {
                        ok = true;
                    }
                }
                // 파일 생성 상태 확인 주기 설정
                Util.DelaySystem(1000); // 1초마다 확인
            }
            return ok;
        }

        /// <summary>
        /// Selects every entity, of any type, lying within padskip2 of the given rectangle. No
        /// selection filter is applied, so frames, text and geometry are all included.
        /// </summary>
        public PromptSelectionResult execFilter_block(string bname_, Point3d minp_, Point3d maxp_, double addvalue_)
        {
            double addvalue = padskip2;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            PromptSelectionResult pres2 = null;

            // The corners run clockwise from the top-left. Example: padskip2 10 and rectangle
            // (0,0)-(420,297) give (-10,307), (430,307), (430,-10) and (-10,-10).
            Point3d minp2 = new Point3d(minp_.X - addvalue, maxp_.Y + addvalue, 0);
            Point3d maxp2 = new Point3d(maxp_.X + addvalue, maxp_.Y + addvalue, 0);
            Point3d minp3 = new Point3d(maxp_.X + addvalue, minp_.Y - addvalue, 0);
            Point3d maxp3 = new Point3d(minp_.X - addvalue, minp_.Y - addvalue, 0);
            Point3dCollection acPts3 = new Point3dCollection();
            acPts3.Add(minp2);
            acPts3.Add(maxp2);
            acPts3.Add(minp3);
            acPts3.Add(maxp3);

            if (filtermethod.Equals("WI"))
            {
                // The window uses the top-left and bottom-right corners, so it covers the same
                // enlarged rectangle as the polygon.
                pres2 = ed.SelectWindow(minp2, minp3);
            }
            else
            {
                pres2 = ed.SelectWindowPolygon(acPts3);
            }
            return pres2;
        }


        /// <summary>
        /// Lays frames out in a row. After one insertion point, the user picks frame blocks one at
        /// a time, up to 100, and everything around each picked frame moves so the frame's min
        /// corner lands in the next slot. Cancelling a pick ends the command.
        /// </summary>
        [CommandMethod("apm")]
        public void apm()
        {
            // Returns the picked block reference, or null when the prompt is cancelled. The prompt
            // accepts only block references.
            BlockReference select_wblock()
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;

                BlockReference pres2 = null;
                using (Transaction acTrans1 = db.TransactionManager.StartTransaction())
                {
                    PromptEntityOptions PEOp = new PromptEntityOptions("\n 폼 블럭 선택하세요!");
                    PEOp.RemoveAllowedClass(typeof(BlockReference));
                    PEOp.SetRejectMessage("Objet non valide.");
                    PEOp.AddAllowedClass(typeof(BlockReference), true);
                    PromptEntityResult rez = ed.GetEntity(PEOp);
                    if (rez.Status != PromptStatus.OK)
                        return pres2;
                    if (rez.Status == PromptStatus.OK)
                    {
                        pres2 = acTrans1.GetObject(rez.ObjectId, OpenMode.ForWrite) as BlockReference;
                    }

                    return pres2;
                }
            }
            // Returns the picked point, or the origin when the prompt is cancelled, in which case
            // the row starts at 0,0.
            Point3d select_wblock_pickpoint()
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;

                Point3d pres2 = new Point3d(0, 0, 0);
                using (Transaction acTrans1 = db.TransactionManager.StartTransaction())
                {
                    Document doc2 = Application.DocumentManager.MdiActiveDocument;
                    var PEOp = new PromptPointOptions("");
                    PEOp.Message = "\n 삽입할 포인트 클릭 ";
                    var rez = doc2.Editor.GetPoint(PEOp);
                    if (rez.Status == PromptStatus.OK)
                    {
                        pres2 = rez.Value;
                        return pres2;

                    }
                }

                return pres2;
            }

            ZwSoft.ZwCAD.Geometry.Point3d pt = select_wblock_pickpoint();
            // Slots are spaced 1000 units apart beyond each frame's width.
            int xgap = 1000;
            double xadd = 0;
            for (int i = 0; i < 100; i++)
            {
                BlockReference drawRef = null;
                drawRef = select_wblock();
                if (drawRef != null)
                {
                    // select_wblock's transaction has ended, so the block is opened again to read it.
                    Extents3d bounds;
                    using (Transaction acTrans1 = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                    {
                        bounds = ((BlockReference)acTrans1.GetObject(drawRef.ObjectId, OpenMode.ForRead)).Bounds.Value;
                    }
                    Point3d pmin = bounds.MinPoint;
                    Point3d pmax = bounds.MaxPoint;

                    // Collects the frame and everything within padskip2 of it. The frame's own min
                    // corner is the reference point for the move.
                    PromptSelectionResult pres = execFilter_block("brname", pmin, pmax, 1);
                    Point3d pt2 = new Point3d(pt.X + xadd, pt.Y, 0);
                    al(pres, pmin, pmax, pt2);
                    // Example: a first frame 8400 wide puts the next slot 9400 units to the right
                    // of the insertion point.
                    xadd = xadd + Math.Abs(pmax.X - pmin.X) + xgap;
                }
                else
                {
                    return;
                }
            }
        }
        /// <summary>
        /// Moves every entity in the selection by the vector from min to pip, so a point at min
        /// ends up on pip. Example: min (5000,3000) and pip (0,0) give a move of (-5000,-3000).
        /// Entities that throw while being moved stay where they are, and the rest are committed.
        /// </summary>
        internal static void al(PromptSelectionResult prRes, Point3d min, Point3d max, Point3d pip)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (prRes.Status != PromptStatus.OK) return;
            ZwSoft.ZwCAD.DatabaseServices.ObjectId[] ids = prRes.Value.GetObjectIds();
            double minx = min.X;
            double miny = min.Y;
            double lx = 0;
            double ly = 0;


            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                foreach (ZwSoft.ZwCAD.DatabaseServices.ObjectId id in ids)
                {
                    ZwSoft.ZwCAD.DatabaseServices.Entity acEnt = tr.GetObject(id, OpenMode.ForWrite) as ZwSoft.ZwCAD.DatabaseServices.Entity;
                    if (null != acEnt)
                    {
                        try
                        {
                            // lx and ly stay 0, so the vector is simply pip minus min for every
                            // entity.
                            Point3d basePt = new Point3d(lx, ly, 0);
                            var vec = basePt.GetVectorTo(new Point3d(lx + pip.X - minx, ly + pip.Y - miny, 0));
                            acEnt.TransformBy(Matrix3d.Displacement(vec));
                        }
                        catch
                        {
                        }
                    }
                }
                tr.Commit();

            }
        }
        #region font, frame bounds
        /// <summary>
        /// Opens the export dialog and reads two ";" fields: a mode and a font or style name. Mode
        /// "font" restyles the text in a picked area, and any other mode changes the typeface of
        /// every text style.
        /// </summary>
        public void fontreplace(string tag)
        {
            string tag1 = "";
            string tag2 = "";
            string fname = "";
            if (WUtil.Call_FormSelExport_Print(tag, tag2, ref tag1) == System.Windows.Forms.DialogResult.OK)
            {
                string[] selstr = tag1.Split(new string[] { ";" }, System.StringSplitOptions.None);
                string work = selstr[0];
                fname = selstr[1];
                if (work.Equals("font"))
                {
                    FilterSelectionSet_FONT(fname, 1);
                }
                else
                {
                    FilterSelectionSet_style(fname, 1);
                }
            }
        }

        /// <summary>
        /// Gives all TEXT and MTEXT crossing a picked area the text style named fname, creating the
        /// style when it is missing. Each MText is replaced by the DBText pieces its Explode
        /// produces, so it no longer exists as one paragraph object.
        /// </summary>
        public static void FilterSelectionSet_FONT(string fname, int addvalue)
        {

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            ZwSoft.ZwCAD.EditorInput.PromptPointOptions PPtOp = new ZwSoft.ZwCAD.EditorInput.PromptPointOptions("\nSelect first corner of plot area: ");
            PPtOp.AllowNone = false;
            ZwSoft.ZwCAD.EditorInput.PromptPointResult PPtRes3 = ed.GetPoint(PPtOp);
            if (PPtRes3.Status != PromptStatus.OK)
                return;
            Point3d PPtRes32 = PPtRes3.Value;



            PromptCornerOptions PPtOp2 = new PromptCornerOptions("\nSelect second corner of plot area: ", PPtRes32);
            PPtRes3 = ed.GetCorner(PPtOp2);
            if (PPtRes3.Status != PromptStatus.OK)
                return;
            Point3d PPtRes22 = PPtRes3.Value;



            var filterList = new[]
                    {
                    new TypedValue((int)DxfCode.Start,"TEXT,MTEXT")   };
            // The area is enlarged by addvalue on every side only when the second corner is up and
            // to the right of the first. Picked the other way, the sides are pulled in by addvalue
            // instead.
            Point3d minp = new Point3d(PPtRes32.X - addvalue, PPtRes32.Y - addvalue, 0);
            Point3d minp2 = new Point3d(PPtRes32.X - addvalue, PPtRes22.Y + addvalue, 0);
            Point3d maxp = new Point3d(PPtRes22.X + addvalue, PPtRes22.Y + addvalue, 0);
            Point3d minp3 = new Point3d(PPtRes22.X + addvalue, PPtRes32.Y - addvalue, 0);
            Point3dCollection acPts3 = new Point3dCollection();
            acPts3.Add(minp);
            acPts3.Add(minp2);
            acPts3.Add(maxp);
            acPts3.Add(minp3);
            SelectionFilter filter1 = new SelectionFilter(filterList);
            PromptSelectionResult pres2 = null;
            // A crossing polygon also takes text that lies only partly inside the area.
            pres2 = ed.SelectCrossingPolygon(acPts3, filter1);
            if (pres2.Status == PromptStatus.OK)
            {
                using (Transaction acTrans1 = db.TransactionManager.StartTransaction())
                {
                    BlockTable acBlkTbl;
                    acBlkTbl = acTrans1.GetObject(db.BlockTableId,
                                                    ZwSoft.ZwCAD.DatabaseServices.OpenMode.ForWrite)
                                                            as BlockTable;

                    SelectionSet selSet = pres2.Value;
                    BlockTableRecord btr = (BlockTableRecord)acTrans1.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                    ZwSoft.ZwCAD.DatabaseServices.OpenMode.ForWrite);
                    var textStyleTable = acTrans1.GetObject(doc.Database.TextStyleTableId, OpenMode.ForWrite) as TextStyleTable;
                    // A new style gets only its name set. Its other properties are the defaults of
                    // a new record.
                    if (!textStyleTable.Has(fname))
                    {
                        textStyleTable.UpgradeOpen();
                        var textStyleTableRecord = new TextStyleTableRecord();
                        textStyleTableRecord.Name = fname;
                        textStyleTable.Add(textStyleTableRecord);
                        acTrans1.AddNewlyCreatedDBObject(textStyleTableRecord, true);
                    }

                    foreach (ZwSoft.ZwCAD.EditorInput.SelectedObject slObj in selSet)
                    {
                        if (slObj != null)
                        {
                            ZwSoft.ZwCAD.DatabaseServices.DBText acEnt = acTrans1.GetObject(slObj.ObjectId, OpenMode.ForWrite) as ZwSoft.ZwCAD.DatabaseServices.DBText;
                            if (acEnt != null)
                            {
                                // Only the style is set; layer, color and the other properties stay.
                                acEnt.UpgradeOpen();
                                acEnt.TextStyleId = textStyleTable[fname];
                            }

                            // DBText and MText are separate classes, so at most one of the two
                            // casts succeeds for a given object.
                            MText acEnt2 = acTrans1.GetObject(slObj.ObjectId, OpenMode.ForWrite) as MText;
                            if (acEnt2 != null)
                            {
                                BlockTableRecord currentSpace = (BlockTableRecord)acTrans1.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                                DBObjectCollection objs = new DBObjectCollection();
                                acEnt2.Explode(objs);
                                // Only the DBText pieces are added to model space with the new
                                // style. Any other pieces Explode returns are not added.
                                foreach (DBObject dbObj in objs)
                                {
                                    Entity ent = dbObj as Entity;
                                    if (ent != null)
                                    {
                                        DBText dBText = dbObj as DBText;
                                        if (dBText != null)
                                        {
                                            dBText.TextStyleId = textStyleTable[fname];
                                            currentSpace.AppendEntity(ent);
                                            acTrans1.AddNewlyCreatedDBObject(ent, true);
                                        }
                                    }
                                }
                                // The original MText is erased only after its pieces have been
                                // added.
                                acEnt2.UpgradeOpen();
                                acEnt2.Erase();
                            }

                        }
                    }
                    acTrans1.Commit();
                    doc.Editor.Regen();
                }

            }
        }
        /// <summary>
        /// Replaces the typeface of every text style with fname, keeping each style's character set
        /// and pitch and turning bold and italic off.
        /// </summary>
        public static void FilterSelectionSet_style(string fname, int addvalue)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {

                TextStyleTable acTextStyleTbl;
                acTextStyleTbl = acTrans.GetObject(acCurDb.TextStyleTableId, OpenMode.ForWrite) as TextStyleTable;

                // Every record in the table is changed, including styles that no text uses.
                foreach (ObjectId acObjId in acTextStyleTbl)
                {

                    TextStyleTableRecord TextStyleTblRcd =
                    (TextStyleTableRecord)acTrans.GetObject(acObjId, OpenMode.ForWrite);
                    ZwSoft.ZwCAD.GraphicsInterface.FontDescriptor f1 = TextStyleTblRcd.Font;
                    ZwSoft.ZwCAD.GraphicsInterface.FontDescriptor f2 = new ZwSoft.ZwCAD.GraphicsInterface.FontDescriptor(fname, false, false, f1.CharacterSet, f1.PitchAndFamily);
                    TextStyleTblRcd.Font = f2;
                }

                acDoc.Editor.Regen();
                acTrans.Commit();
            }
        }

        /// <summary>
        /// Finds the widest polyline longer than 10 among the pieces of acBlock_ and of block
        /// references nested one level inside it, writes its extents to minp1_ and maxp1_, and
        /// returns its width. Pieces from Explode are not added to the drawing. With no such
        /// polyline it returns 0 and the ref points keep their input values. Example: an outer
        /// border 8400 wide and a title box 1800 wide give 8400.
        /// </summary>
        public double get_ExplodeEntities_width(Document doc, Database acCurDb, Editor ed, Transaction acTrans1_, BlockReference acBlock_, ref Point3d minp1_, ref Point3d maxp1_)
        {
            double mPolyLength = 0;
            using (Transaction acTrans2 = acCurDb.TransactionManager.StartTransaction())
            {
                ZwSoft.ZwCAD.DatabaseServices.DBObjectCollection acDBObjColl = new ZwSoft.ZwCAD.DatabaseServices.DBObjectCollection();
                BlockTable acBlkTbl;
                acBlkTbl = acTrans2.GetObject(acCurDb.BlockTableId,
                                                ZwSoft.ZwCAD.DatabaseServices.OpenMode.ForRead) as BlockTable;
                BlockTableRecord acBlkTblRec;
                acBlkTblRec = acTrans2.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                ZwSoft.ZwCAD.DatabaseServices.OpenMode.ForWrite) as BlockTableRecord;

                acBlock_.Explode(acDBObjColl);
                foreach (var acEnt in acDBObjColl)
                {
                    BlockReference acBlock1 = acEnt as BlockReference;
                    if (acBlock1 != null)
                    {
                        {
                            DBObjectCollection acDBObjColl2 = new DBObjectCollection();
                            acBlock1.Explode(acDBObjColl2);
                            foreach (var acEnt2 in acDBObjColl2)
                            {
                                Polyline mPoly2 = acEnt2 as Polyline;
                                if (mPoly2 != null)
                                {
                                    if (mPoly2.Length > 10)
                                    {
                                        Point3d minp1 = mPoly2.Bounds.Value.MinPoint;
                                        Point3d maxp1 = mPoly2.Bounds.Value.MaxPoint;
                                        double mPolyLength2 = Math.Abs(maxp1.X - minp1.X);
                                        // Only a strictly wider polyline replaces the current
                                        // choice, so among equal widths the first one found wins.
                                        if (mPolyLength2 > mPolyLength)
                                        {
                                            mPolyLength = mPolyLength2;
                                            minp1_ = minp1;
                                            maxp1_ = maxp1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    Polyline mPoly = acEnt as Polyline;
                    if (mPoly != null)
                    {
                        if (mPoly.Length > 10)
                        {
                            Point3d minp1 = mPoly.Bounds.Value.MinPoint;
                            Point3d maxp1 = mPoly.Bounds.Value.MaxPoint;
                            double mPolyLength2 = Math.Abs(maxp1.X - minp1.X);
                            if (mPolyLength2 > mPolyLength)
                            {
                                mPolyLength = mPolyLength2;
                                minp1_ = minp1;
                                maxp1_ = maxp1;
                            }
                        }
                    }
                }
            }
            return mPolyLength;
        }


        /// <summary>
        /// For a polyline longer than 10 with a nonzero extent width, writes its extents to the ref
        /// points and returns that width. Otherwise it returns 0 and leaves the ref points
        /// unchanged. Example: a 420 by 297 rectangle returns 420.
        /// </summary>
        public double get_PolyWidth(Polyline mPoly2, ref Point3d minp1_, ref Point3d maxp1_)
        {
            double mPolyLength = 0;
            if (mPoly2 != null)
            {
                if (mPoly2.Length > 10)
                {
                    Point3d minp1 = mPoly2.Bounds.Value.MinPoint;
                    Point3d maxp1 = mPoly2.Bounds.Value.MaxPoint;
                    double mPolyLength2 = Math.Abs(maxp1.X - minp1.X);
                    if (mPolyLength2 > mPolyLength)
                    {
                        mPolyLength = mPolyLength2;
                        minp1_ = minp1;
                        maxp1_ = maxp1;
                    }
                }
            }
            return mPolyLength;

        }

        /// <summary>
        /// Moves the polyline to layer DEFPOINTS and makes it visible. mPoly2 must already be open
        /// in the caller's transaction, since UpgradeOpen acts on that object. A null polyline is
        /// ignored.
        /// </summary>
        public void set_PolyLayer(Database acCurDb, Polyline mPoly2)
        {
            using (Transaction acTrans1 = acCurDb.TransactionManager.StartTransaction())
            {
                if (mPoly2 != null)
                {
                    mPoly2.UpgradeOpen();
                    mPoly2.Layer = "DEFPOINTS";
                    mPoly2.Visible = true;
                    acTrans1.Commit();
                }
            }

        }
        #endregion


        #region union
        /// <summary>
        /// Reads folder and naming settings from the union dialog and asks for an insertion point.
        /// It then inserts every .dwg file in the folder as a block, side by side to the right, and
        /// starts the EXP explode command after the last file.
        /// </summary>
        [CommandMethod("apdu")]
        public void apdu(string tag)
        {
            string fname = "";
            Point3d pt;
            string tag1 = "";
            string tag2 = "";
            if (WUtil.Call_FormSelExport_union(tag, tag2, ref tag1) == System.Windows.Forms.DialogResult.OK)
            {
                string[] selstr = tag1.Split(new string[] { ";" }, System.StringSplitOptions.None);
                // folder here is a local variable, so the field used by the export commands is
                // left unchanged. fcnt, cno, zoom and the two layer fields are overwritten,
                // though.
                string folder = "c:\\1\\";
                folder = selstr[4];
                fname = selstr[5];
                fcnt = selstr[6];
                cno = selstr[7];
                zoom = selstr[8];
                layer_nm = selstr[9];
                layer_cnt = selstr[10];
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;
                try
                {
                    PromptPointOptions PPtOp2 = new PromptPointOptions("\n 삽입할 포인트에 클릭: ");
                    PPtOp2.AllowNone = false;
                    PromptPointResult PPtRes2 = ed.GetPoint(PPtOp2);
                    if (PPtRes2.Status == PromptStatus.OK)
                    {
                        pt = PPtRes2.Value;
                    }
                    else
                    {
                        return;
                    }
                }
                catch (System.Exception ex)
                {
                    Util.InfoMsg("error", ex.Message.ToString());
                    return;
                }



                List<BlockReference> brlist = new List<BlockReference>();
                int no = 1;
                using (Transaction acTrans1 = db.TransactionManager.StartTransaction())
                {
                    double blockWidth = 0;

                    // Nothing is inserted when the folder does not exist.
                    if (System.IO.Directory.Exists(folder))
                    {
                        DirectoryInfo dir = new DirectoryInfo(folder);
                        double xx1 = pt.X;
                        double yy1 = pt.Y;

                        // GetFiles returns files in no guaranteed order, so the left-to-right
                        // order follows whatever the file system gives.
                        foreach (FileInfo file in dir.GetFiles())
                        {
                            if (file.Extension.ToLower().CompareTo(".dwg") == 0)
                            {
                                string fullpath = file.FullName;
                                //파일에서 블럭추출 
                                string dt = DateTime.Now.ToString("yyyyMMddHHmmss");
                                // Block names join "SASACDWG_", the current time to the second and
                                // the file number, so names differ within one run.
                                string bname2 = "SASACDWG_" + dt + "_" + Util.PaddingLeftByZero(no.ToString(), 3);
                                if (System.IO.File.Exists(fullpath))
                                {
                                    acTrans1.Dispose();
                                    pt = new Point3d(xx1, yy1, 0);
                                    Util.InsertBlock6(pt, fullpath, bname2, 0, ref blockWidth, 0, "1", "1", "");

                                    // blockWidth is filled by InsertBlock6 and is treated as the
                                    // inserted width. The next file starts 100 units to its right.
                                    xx1 = xx1 + blockWidth + 100;
                                    // The .dwg count is read from disk again for each file.
                                    // Example: with three .dwg files the check is true after the
                                    // third insert, when no is 3.
                                    if (dir.GetFiles().Count(f => f.Extension.ToLower().CompareTo(".dwg") == 0) == no)
                                    {
                                        ExplodeEntities();
                                    }
                                    no++;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a window, selects the block references lying fully inside it and explodes each
        /// one into a collection. A regen follows the commit.
        /// </summary>
        public void FilterSelectionSet_explode()
        {
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;

                ZwSoft.ZwCAD.EditorInput.PromptPointOptions PPtOp = new ZwSoft.ZwCAD.EditorInput.PromptPointOptions("\nSelect first corner of explode area: ");
                PPtOp.AllowNone = false;
                ZwSoft.ZwCAD.EditorInput.PromptPointResult PPtRes3 = ed.GetPoint(PPtOp);
                if (PPtRes3.Status != PromptStatus.OK)
                    return;
                Point3d PPtRes32 = PPtRes3.Value;



                PromptCornerOptions PPtOp2 = new PromptCornerOptions("\nSelect second corner of explode area: ", PPtRes32);
                PPtRes3 = ed.GetCorner(PPtOp2);
                if (PPtRes3.Status != PromptStatus.OK)
                    return;
                Point3d PPtRes22 = PPtRes3.Value;



                Point3d minp = new Point3d(0, 0, 0);
                Point3d maxp = new Point3d(0, 0, 0);
                UtilP.Convert_MinMax(PPtRes32, PPtRes22, 1, ref minp, ref maxp);

                PromptSelectionResult pres2 = null;

                var filterList = new[]
                        {
                                new TypedValue((int)DxfCode.Start,"INSERT")
                        };
                SelectionFilter filter1 = new SelectionFilter(filterList);
                pres2 = ed.SelectWindow(minp, maxp, filter1);

                if (pres2.Status == PromptStatus.OK)
                {
                    using (doc.LockDocument())
                    {
                        using (Transaction acTrans1 = db.TransactionManager.StartTransaction())
                        {
                            foreach (ZwSoft.ZwCAD.DatabaseServices.ObjectId acObjId in pres2.Value.GetObjectIds())
                            {
                                Entity acEnt = acTrans1.GetObject(acObjId, OpenMode.ForWrite) as Entity;
                                if (acEnt.Bounds.HasValue)
                                {
                                    ZwSoft.ZwCAD.Geometry.Point3d minp0 = acEnt.Bounds.Value.MinPoint;
                                    ZwSoft.ZwCAD.Geometry.Point3d maxp0 = acEnt.Bounds.Value.MaxPoint;
                                    BlockReference acBlock_ = acEnt as BlockReference;
                                    if (acBlock_ != null)
                                    {
                                        DBObjectCollection acDBObjColl = new DBObjectCollection();
                                        acBlock_.Explode(acDBObjColl);
                                    }


                                }
                            }
                            acTrans1.Commit();
                        }
                        doc.Editor.Regen();
                    }
                }
                else
                {
                    UtilP.InfoMsg("error", "자료 없음 3!");
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message.ToString());
            }
        }

        /// <summary>
        /// Explodes the selected objects into the current space and erases each original that
        /// exploded. Because of UsePickSet, a selection made before the command can be used.
        /// </summary>
        [CommandMethod("EXP", CommandFlags.UsePickSet)]
        public void ExplodeEntities()
        {
            // Waits through Util.DelaySystem before prompting. apdu calls this method right after
            // inserting its last block.
            Util.DelaySystem(1000);
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // Ask the user to select the entities to explode
            PromptSelectionOptions selOpts = new PromptSelectionOptions();
            selOpts.MessageForAdding = "\n해체할 객체선택를 선택 하세요! ";
            selOpts.AllowDuplicates = false;
            selOpts.AllowSubSelections = true;
            selOpts.RejectObjectsFromNonCurrentSpace = true;
            selOpts.RejectObjectsOnLockedLayers = false;

            PromptSelectionResult selRes = ed.GetSelection(selOpts);
            if (selRes.Status != PromptStatus.OK)
                return;

            bool udel = false;
            // udel is set when the selection holds anything, and then every object that explodes
            // is erased after its pieces are collected.
            if (selRes.Value.Count > 0)
            {
                udel = true;
            }
            // Start a transaction
            Transaction acTrans = db.TransactionManager.StartTransaction();
            using (acTrans)
            {
                // Collect exploded objects
                DBObjectCollection explodedObjs = new DBObjectCollection();

                // All pieces gather in one collection and are added together after the loop, so
                // nothing is appended if the loop throws a different exception.
                foreach (SelectedObject so in selRes.Value)
                {
                    Entity ent = (Entity)acTrans.GetObject(so.ObjectId, OpenMode.ForRead);
                    // An entity that cannot be exploded, such as a line, is left as it is.
                    try
                    {
                        ent.Explode(explodedObjs);
                    }
                    catch (ZwSoft.ZwCAD.Runtime.Exception)
                    {
                        continue;
                    }
                    if (udel)
                    {
                        ent.UpgradeOpen();
                        ent.Erase();
                    }
                }

                // Add exploded objects to the database
                BlockTableRecord btr = (BlockTableRecord)acTrans.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                // Pieces go to the current space. This matches where the originals were, because
                // objects from other spaces are rejected at selection.
                foreach (Entity ent1 in explodedObjs)
                {
                    btr.AppendEntity(ent1);
                    acTrans.AddNewlyCreatedDBObject(ent1, true);
                }

                acTrans.Commit();
            }
        }


        #endregion


        /// <summary>
        /// Enlarges the plot scale by margin percent and formats it with two decimals. The decimal
        /// separator follows the current culture. Example: asch 20 and margin 5 give 20 + 1 =
        /// "21.00", and margin 0 gives "20.00".
        /// </summary>
        private string conMargin(double asch)
        {
            double zz = (asch * (Convert.ToDouble(margin) / 100));
            double asch2 = asch + zz;
            return String.Format("{0:0.00}", asch2);
        }

    }
}
