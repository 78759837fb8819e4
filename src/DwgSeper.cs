/*
 * Opens DWG drawings in ZwCAD, zooms each to extents, sets its LTSCALE and saves it to a new path,
 * mostly by sending LISP text to the document command line. do_act pairs an entry of dwgFiles with
 * the entry of scales at the same index. It maps the source folder "\dwg0\" to "\dwg\" and hands
 * both paths to OpenDrawing_do. The other open-and-save methods differ in how they save: a queued
 * SAVEAS, or CloseAndSave. OpenSaveDwgFiles works on side databases without opening editor
 * documents, and overwrites each file in place. Failures are reported through message boxes or
 * alert dialogs instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Windows;
using Application = ZwSoft.ZwCAD.ApplicationServices.Application;

namespace dradalix
{
    class DwgSeper
    {
        public string filename = "";


        /// <summary>
        /// Parallel to scales: index i of dwgFiles is saved with the LTSCALE text at index i of
        /// scales.
        /// </summary>
        public List<string> dwgFiles = new List<string>();
        public List<string> scales = new List<string>();

        const string sfxSep = " ";
        const string extSep = ".";
        /// <summary>
        /// Target paths have this separator replaced by lspSep before being embedded in LISP, so
        /// D:\dwg\a.dwg is sent as D:/dwg/a.dwg.
        /// </summary>
        const string pthSep = "\\";
        const string lspSep = "/"; // wants forward slash in lisp
        const string pthSep2 = @"\\"; // lisp needs double backslashes
        public int okcnt, maxcnt;
        const string dwgExt = ".dwg";

        /// <summary>
        /// Example: ...\dwg0\a.dwg becomes ...\dwg\a.dwg; Replace is case-sensitive, and without a
        /// match toFile equals fromFile.
        /// </summary>
        public async void do_act(int mcnt)
        {
            string fromFile = dwgFiles[mcnt];
            string toFile = dwgFiles[mcnt].Replace("\\dwg0\\", "\\dwg\\");
            OpenDrawing_do(fromFile, toFile, scales[mcnt]);
        }

        public async void doc_LispEnded(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the drawing under a document lock and queues a zoom and a LISP SAVEAS to
        /// strFileNameNew; returns true once the commands are queued, not once the save finishes.
        /// </summary>
        public async Task<bool> OpenDrawing_do22(String strFileName, String strFileNameNew, String lt_scale_)
        {
            bool result = false;
            try
            {

                var docManager = Application.DocumentManager;
                if (File.Exists(strFileName))
                {

                    var doc = docManager.Open(strFileName, false);
                    using (doc.LockDocument())
                    {
                        doc.LispEnded += new EventHandler(doc_LispEnded);

                        // SendStringToExecute only queues the text, so the zoom and the later LISP
                        // run after this method has moved on.
                        doc.SendStringToExecute("._zoom extents ", true, false, false);

                        // CMDECHO is read before the LISP silences echo, so the queued string can
                        // restore the original value afterwards.
                        var CMDECHO = Application.GetSystemVariable("CMDECHO");
                        // Removing an existing target keeps SAVEAS from raising a replace prompt
                        // that the scripted answers do not cover.
                        if (File.Exists(strFileNameNew)) { File.Delete(strFileNameNew); }
                        Util.DelaySystem(100);
                        string st = strFileNameNew.Replace(pthSep, lspSep);
                        // With lt_scale_ "2" and st "D:/dwg/a.dwg" this sets LTSCALE to 2, turns
                        // echo off, runs SAVEAS to that path and restores echo; lt_scale_ is
                        // inserted raw, so it must be valid LISP number text.
                        string cmd1 = @"(setvar ""LTSCALE"" " + lt_scale_ + ")" +
                            @"(setvar ""CMDECHO"" 0)" +
                            @"(command ""_.SAVEAS"" """" """ + st + @""")" +
                            @"(setvar ""CMDECHO"" " + CMDECHO.ToString() + ")" +
                            @"(princ) ";
                        doc.SendStringToExecute(cmd1, false, false, false);

                        Util.DelaySystem(100);
                        result = true;

                    }

                }
                else
                {
                    result = false;
                    docManager.MdiActiveDocument.Editor.WriteMessage("File " + strFileName + " does not exist.");
                    MessageBox.Show("File " + strFileName + " does not exist.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
            }

            return result;

        }

        /// <summary>
        /// Zooms through the late-bound application object while the document is locked, then saves
        /// it to the new path with CloseAndSave; LTSCALE is not applied here.
        /// </summary>
        public async Task<bool> OpenDrawing_do5(String strFileName, String strFileNameNew, String lt_scale_)
        {
            bool result = false;
            try
            {
                var docManager = Application.DocumentManager;
                if (File.Exists(strFileName))
                {
                    // Open a Document


                    var doc = docManager.Open(strFileName, false);
                    using (doc.LockDocument())
                    {
                        dynamic res = Application.ZcadApplication;

                        res.ZoomExtents();
                    }

                    // The old target is deleted first, so the document is then closed and saved
                    // to strFileNameNew.
                    if (File.Exists(strFileNameNew)) { File.Delete(strFileNameNew); }
                    doc.CloseAndSave(strFileNameNew);
                    var CMDECHO = Application.GetSystemVariable("CMDECHO");
                    Util.DelaySystem(100);
                    string st = strFileNameNew.Replace(pthSep, lspSep);
                    Util.DelaySystem(100);
                    result = true;

                }
                else
                {
                    result = false;
                    docManager.MdiActiveDocument.Editor.WriteMessage("File " + strFileName + " does not exist.");
                    MessageBox.Show("File " + strFileName + " does not exist.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
            }

            return result;

        }
        /// <summary>
        /// Used by do_act: no document lock is taken. The zoom is queued, then one LISP string that
        /// sets LTSCALE, saves in a chosen format, restores CMDECHO and closes the drawing.
        /// </summary>
        public bool OpenDrawing_do(String strFileName, String strFileNameNew, String lt_scale_)
        {
            bool result = false;
            try
            {

                var docManager = Application.DocumentManager;
                if (File.Exists(strFileName))
                {

                    var doc = docManager.Open(strFileName, false);

                    doc.SendStringToExecute("._zoom extents ", false, false, false);
                    var CMDECHO = Application.GetSystemVariable("CMDECHO");
                    if (File.Exists(strFileNameNew)) { File.Delete(strFileNameNew); }
                    Util.DelaySystem(100);
                    string st = strFileNameNew.Replace(pthSep, lspSep);
                    // DwgVersion.AC1027.ToString() yields "AC1027", which is not "AC1032", so
                    // strCadVer becomes "2013".
                    string strCadVer = DwgVersion.AC1027.ToString();
                    if (strCadVer.Equals("AC1032")) { strCadVer = "2018"; } else { strCadVer = "2013"; }
                    string cmd1 = @"(setvar ""LTSCALE"" " + lt_scale_ + ")" +
                        @"(setvar ""CMDECHO"" 0)" +
                        @"(command ""_.SAVEAS"" """ + strCadVer + @""" """ + st + @""")" +
                        @"(setvar ""CMDECHO"" " + CMDECHO.ToString() + ")" +
                        @"(princ) " +
                    @"(command ""_.CLOSE"" )" +
                        @"(princ) ";
                    // Activation is true so that the newly opened drawing becomes active when the
                    // queued text runs.
                    doc.SendStringToExecute(cmd1, true, false, false);
                    Util.DelaySystem(100);
                    result = true;

                }
                else
                {
                    // A missing source is reported on the active document's command line and in a
                    // message box, and false is returned.
                    result = false;
                    docManager.MdiActiveDocument.Editor.WriteMessage("File " + strFileName + " does not exist.");
                    MessageBox.Show("File " + strFileName + " does not exist.");
                }
            }
            catch (Exception ex)
            {
                // result is only set to true as the last step of the try block, so any exception
                // before that point leaves it false.
                MessageBox.Show(ex.Message.ToString());
            }

            return result;

        }


        /// <summary>
        /// Each file is read into a side Database, gets a circle added to model space, and is
        /// written back to its own path in AC1027 format.
        /// </summary>
        public void OpenSaveDwgFiles()
        {
            try
            {

                for (int i = 0; i < dwgFiles.Count; i++)
                {

                    string st = dwgFiles[i];
                    // These arguments create an empty database that has no document, which
                    // ReadDwgFile then fills.
                    using (Database psDb = new Database(false, true))
                    {

                        psDb.ReadDwgFile(st, FileOpenMode.OpenForReadAndAllShare, false, null);

                        using (Transaction tr = psDb.TransactionManager.StartTransaction())
                        {

                            BlockTable bt = tr.GetObject(psDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                            // Model space is opened for write because appendng the circle modifies
                            // it.
                            BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                            using (ZwSoft.ZwCAD.DatabaseServices.Circle cir = new ZwSoft.ZwCAD.DatabaseServices.Circle())
                            {
                                // Adds a circle centred at (1,1,0) with radius 2 to each file.
                                cir.Center = new ZwSoft.ZwCAD.Geometry.Point3d(1, 1, 0);
                                cir.Radius = 2;
                                btr.AppendEntity(cir);
                                tr.AddNewlyCreatedDBObject(cir, true);
                            }
                            // LTSCALE is set through the active editor document, which is separate
                            // from psDb.
                            var doc = ((dynamic)Application.ZcadApplication).ActiveDocument;

                            doc.SendCommand("(setvar \"LTSCALE\" " + "3" + ")");
                            tr.Commit();

                        }
                        // The save runs after the commit, so the circle is part of the saved file.
                        psDb.SaveAs(st, DwgVersion.AC1027);

                    }




                }



                Application.ShowAlertDialog("All files processed");
            }
            catch (Exception ex)
            {
                // An exception ends the loop; files saved before it keep their changes, and the
                // full exception text is shown.
                Application.ShowAlertDialog(ex.ToString());
            }
        }
    }
}
