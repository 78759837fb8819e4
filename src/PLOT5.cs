/*
 * Plots regions of the active ZWCAD drawing, one sheet for each string in pdfPreview. MPLOT5 opens
 * the current layout inside a document lock and a transaction and passes it to
 * SetPlotSettingsAndPrint. That method builds the settings for each entry and calls PrintLayout,
 * which runs Print through the publish engine in the foreground. Device, paper and style table
 * come from the public fields, which callers fill along with pdfPreview and IsPrint before the
 * command runs. SetClosestMediaName and GetSizeByLocaleMediaName choose paper by area and are
 * separate from that path.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.EditorInput;

using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.PlottingServices;
using ZwSoft.ZwCAD.Runtime;
using Document = ZwSoft.ZwCAD.ApplicationServices.Document;

namespace dradalix
{
    public class PLOT5
    {
        /// <summary>
        /// Each entry has semicolon-separated fields in this order: lower-left "x,y", upper-right
        /// "x,y", a scale field split on '=', the output file name, an orientation flag compared
        /// with "L", and a sixth field read only by the single path. The entry count also sets both
        /// progress displays.
        /// </summary>
        public List<string> pdfPreview = new List<string>();
        public string DocumentName;

        /// <summary>
        /// Every entry takes its device from devname, its media from media_name and its style table
        /// from stylecb. The plotter_name argument does not select the device.
        /// </summary>
        public string devname = "ALNONO DWG To PDF.pc3";
        public string media_name = "UserDefinedMetric (420.00 x 297.00MM)_1";
        public string stylecb = "ALNONO 건축.ctb";
        /// <summary>
        /// When true, entries use the printer rotation table ("L" gives 90°, anything else 0°).
        /// When false, they use the file table, which is the reverse.
        /// </summary>
        public bool IsPrint = false;
        public string layout_name = "Model";
        Document doc;
        Database db;

        Editor ed;
        Layout acLayout;
        /// <summary>
        /// Kept as a field so that the catch in MPLOT5 can close the form that
        /// SetPlotSettingsAndPrint replaced it with.
        /// </summary>
        FmProgress form2 = new FmProgress();

        /// <summary>
        /// Caches the active document, its database and its editor. MPLOT5 reads all three again
        /// itself, so it does not depend on this running first.
        /// </summary>
        public void Initialize()
        {
            doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            db = doc.Database;
            ed = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
        }

        public void Terminate()
        {
        }

        [CommandMethod("MPLOT5")]
        public void MPLOT5()
        {
            // Each non-FIT entry replaces this value with its own denominator, so it matters only
            // as the value carried into the retry path.
            var scale = 30.0;
            doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            db = doc.Database;
            ed = doc.Editor;
            DocumentName = doc.Name;
            try
            {
                // The lock and the transaction span the whole batch, so the layout opened here
                // stays valid for every entry. The commit happens only after plotting returns.
                using (doc.LockDocument())
                {
                    using (Transaction acTrans = doc.TransactionManager.StartTransaction())
                    {
                        var layoutManager = LayoutManager.Current;
                        var current = layoutManager.CurrentLayout;
                        // Plots whichever layout tab is current, whether model space or a paper
                        // space layout.
                        ObjectId Id = layoutManager.GetLayoutId(current);
                        acLayout = acTrans.GetObject(Id, OpenMode.ForRead) as Layout;
                        SetPlotSettingsAndPrint("DWG to PDF.pc3", acLayout, scale);
                        acTrans.Commit();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Closes any progress form still open, then reports the error in a message box.
                if (form2 != null) form2.Close();
                Util.InfoMsg("알림=>", "Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// If an entry throws, the batch goes on in SetPlotSettingsAndPrint_single from that entry,
        /// so entries that already printed are not plotted again.
        /// </summary>
        public void SetPlotSettingsAndPrint(string plotter_name, Layout layout, double scale, int copy_count = 1)
        {
            // A new progress form is made on each run, with its maximum set to the entry count.
            // Before each entry the bar is set to i+1, so the third of ten shows "3 / 10".
            form2 = new FmProgress();
            form2.SetProgressValue_title("3.PLOT 중..");
            form2.maxr = pdfPreview.Count;
            form2.Show();
            form2.InitProgressBar1(1, "");
            // Declared outside the try so that the catch can pass the index of the entry that
            // failed.
            int i = 0;
            try
            {
                PlotSettingsValidator psv = PlotSettingsValidator.Current;
                // One PlotSettings object serves all entries. CopyFrom(layout) reloads the
                // layout's settings into it at the start of each entry, and the calls that follow
                // override what that entry needs.
                using (PlotSettings plot_settings = new PlotSettings(layout.ModelType))
                {
                    for (i = 0; i < pdfPreview.Count; i++)
                    {
                        // An entry with fewer than five fields throws here, which hands the batch
                        // to the single path starting from this entry.
                        string[] regions = pdfPreview[i].Split(new string[] { ";" }, StringSplitOptions.None);

                        var p1 = regions[0].Split(new string[] { "," }, StringSplitOptions.None);
                        var p2 = regions[1].Split(new string[] { "," }, StringSplitOptions.None);
                        // psize is the scale field split on '='. "A3=50" gives {"A3","50"} and a
                        // 1:50 custom scale. FIT is chosen only when one whole piece equals "FIT",
                        // because Contains here compares array elements.
                        var psize = regions[2].Split(new string[] { "=" }, StringSplitOptions.None);

                        var layoutname = regions[3];
                        var hv = regions[4];

                        form2.InitProgressBar1(i + 1, (i + 1).ToString() + " / " + pdfPreview.Count.ToString());                       
                        form2.Update();
                        psv.SetPlotOrigin(plot_settings, Point2d.Origin);
                        plot_settings.CopyFrom(layout);
                        plot_settings.PrintLineweights = true;

                        // Coordinates are parsed with the current culture's number format.
                        Point3d minPoint = new Point3d(Convert.ToDouble(p1[0]), Convert.ToDouble(p1[1]), 0);
                        Point3d maxPoint = new Point3d(Convert.ToDouble(p2[0]), Convert.ToDouble(p2[1]), 0);
                        // Zooming to the region first makes GetCurrentView return the view in
                        // which the window will be expressed.
                        doc.Editor.ZoomWindow20(minPoint, maxPoint);
                        ViewTableRecord currentView = doc.Editor.GetCurrentView();
                        var window = new Extents3d(minPoint, maxPoint);

                        // Transform from WCS to DCS  
                        Matrix3d WCStoDCS = Matrix3d.PlaneToWorld(currentView.ViewDirection);
                        // PlaneToWorld, followed by a shift to the view target and a rotation by
                        // the negative twist, builds the DCS-to-WCS matrix. Inverting it gives
                        // WCS-to-DCS, which is needed because the plot window area is given in the
                        // view's display coordinates.
                        WCStoDCS = Matrix3d.Displacement(currentView.Target - Point3d.Origin) * WCStoDCS;
                        WCStoDCS = Matrix3d.Rotation(-currentView.ViewTwist, currentView.ViewDirection, currentView.Target) * WCStoDCS;
                        WCStoDCS = WCStoDCS.Inverse();

                        // Transform from WCS to DCS  
                        window.TransformBy(WCStoDCS);
                        // Both layout types get a window plot over the transformed corners, and
                        // only the X and Y of those extents are used.
                        if (acLayout.ModelType == false)
                        {
                            psv.SetPlotType(plot_settings, PlotType.Window);
                            psv.SetPlotWindowArea(plot_settings, new Extents2d(window.MinPoint.X, window.MinPoint.Y, window.MaxPoint.X, window.MaxPoint.Y));

                        }
                        else
                        {
                            psv.SetPlotType(plot_settings, PlotType.Window);
                            psv.SetPlotWindowArea(plot_settings, new Extents2d(window.MinPoint.X, window.MinPoint.Y, window.MaxPoint.X, window.MaxPoint.Y));
                        }
                        // RefreshLists updates the validator's media and style lists for the
                        // device just set, before scale and rotation are applied.
                        psv.SetPlotConfigurationName(plot_settings, devname, media_name);
                        psv.SetCurrentStyleSheet(plot_settings, stylecb);
                        psv.RefreshLists(plot_settings);

                        // An empty media_name aborts this entry and moves the batch to the single
                        // path.
                        if (string.IsNullOrEmpty(media_name))
                            throw new System.Exception("Paper format not found");

                        if (psize.Contains("FIT"))
                        {
                            psv.SetUseStandardScale(plot_settings, true);
                            psv.SetStdScaleType(plot_settings, StdScaleType.ScaleToFit);
                            psv.SetPlotCentered(plot_settings, true);
                        }
                        else
                        {
                            psv.SetPlotPaperUnits(plot_settings, PlotPaperUnit.Millimeters);
                            // A scale field with no '=' leaves psize with one element, so psize[1]
                            // throws here. So does text after '=' that is not a number.
                            scale = Convert.ToDouble(psize[1]);

                            psv.SetUseStandardScale(plot_settings, false);
                            // CustomScale(1, scale) means one millimetre on paper per scale
                            // drawing units; for example, 50 gives 1:50.
                            psv.SetCustomPrintScale(plot_settings, new CustomScale(1, scale));

                            psv.SetPlotCentered(plot_settings, true);
                        }

                        if (IsPrint)
                        {
                            if (hv.Equals("L"))
                            {
                                psv.SetPlotRotation(plot_settings, PlotRotation.Degrees090);
                            }
                            else
                            {
                                psv.SetPlotRotation(plot_settings, PlotRotation.Degrees000);
                            }
                        }
                        else
                        {
                            if (hv.Equals("L"))
                                psv.SetPlotRotation(plot_settings, PlotRotation.Degrees000);
                            else
                                psv.SetPlotRotation(plot_settings, PlotRotation.Degrees090);
                        }
                        psv.SetPlotCentered(plot_settings, true);
                        // Each copy is a separate PrintLayout call with the same file name and
                        // entry index.
                        for (int j = 0; j < copy_count; ++j)
                        {
                            PrintLayout(plot_settings, layout.ObjectId, layout.LayoutName,layoutname,i);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                // The form is closed before the handoff because the single path shows no progress.
                form2.Close();
                SetPlotSettingsAndPrint_single(plotter_name, layout, scale, copy_count, i);
            }

            form2.Close();

        }

        /// <summary>
        /// Same as the batch path without the progress form, from the entry start on. For non-"L"
        /// file output the sixth field also selects rotation: "4.7" gives 270 degrees, "1.5" gives
        /// 90 degrees, and anything else gives 0 degrees.
        /// </summary>
        public void  SetPlotSettingsAndPrint_single(string plotter_name, Layout layout, double scale, int copy_count = 1, int start = 0)
        {            
            try
            {
                PlotSettingsValidator psv = PlotSettingsValidator.Current;
                using (PlotSettings plot_settings = new PlotSettings(layout.ModelType))
                {
                    // If the entry at start fails the same way again, the catch below reports it
                    // and the remaining entries are not plotted.
                    for (int i = start; i < pdfPreview.Count; i++)
                    {
                        string[] regions = pdfPreview[i].Split(new string[] { ";" }, StringSplitOptions.None);

                        var p1 = regions[0].Split(new string[] { "," }, StringSplitOptions.None);
                        var p2 = regions[1].Split(new string[] { "," }, StringSplitOptions.None);
                        var psize = regions[2].Split(new string[] { "=" }, StringSplitOptions.None);

                        var layoutname = regions[3];
                        var hv = regions[4];
                        // A sixth field is required here, so five-field entries that the batch
                        // path accepted throw on this line.
                        var ps = regions[5];


                        psv.SetPlotOrigin(plot_settings, Point2d.Origin);
                        plot_settings.CopyFrom(layout);
                        plot_settings.PrintLineweights = true;

                        Point3d minPoint = new Point3d(Convert.ToDouble(p1[0]), Convert.ToDouble(p1[1]), 0);
                        Point3d maxPoint = new Point3d(Convert.ToDouble(p2[0]), Convert.ToDouble(p2[1]), 0);
                        doc.Editor.ZoomWindow20(minPoint, maxPoint);
                        ViewTableRecord currentView = doc.Editor.GetCurrentView();
                        Extents3d window = new Extents3d(minPoint, maxPoint);

                        // Transform from WCS to DCS  
                        Matrix3d WCStoDCS = Matrix3d.PlaneToWorld(currentView.ViewDirection);
                        WCStoDCS = Matrix3d.Displacement(currentView.Target - Point3d.Origin) * WCStoDCS;
                        WCStoDCS = Matrix3d.Rotation(-currentView.ViewTwist, currentView.ViewDirection, currentView.Target) * WCStoDCS;
                        WCStoDCS = WCStoDCS.Inverse();

                        // Transform from WCS to DCS  
                        window.TransformBy(WCStoDCS);
                        psv.SetPlotConfigurationName(plot_settings, devname, media_name);
                        psv.SetCurrentStyleSheet(plot_settings, stylecb);
                         psv.RefreshLists(plot_settings);

                        if (string.IsNullOrEmpty(media_name))
                            throw new System.Exception("Paper format not found");

                        if (psize.Contains("FIT"))
                        {
                            psv.SetUseStandardScale(plot_settings, true);
                            psv.SetStdScaleType(plot_settings, StdScaleType.ScaleToFit);
                            psv.SetPlotCentered(plot_settings, true);
                        }
                        else
                        {
                            psv.SetPlotPaperUnits(plot_settings, PlotPaperUnit.Millimeters);
                            scale = Convert.ToDouble(psize[1]);

                            psv.SetUseStandardScale(plot_settings, false);
                            psv.SetCustomPrintScale(plot_settings, new CustomScale(1, scale));

                            psv.SetPlotCentered(plot_settings, true);
                        }

                        if (IsPrint)
                        {
                            if (hv.Equals("L"))
                            {
                                psv.SetPlotRotation(plot_settings, PlotRotation.Degrees090);
                            }
                            else
                            {
                                psv.SetPlotRotation(plot_settings, PlotRotation.Degrees000);
                            }
                        }
                        else
                        {
                            if (hv.Equals("L"))
                                psv.SetPlotRotation(plot_settings, PlotRotation.Degrees000);
                            else
                            {
                                // On a string, Contains is a substring test, so any text holding
                                // "4.7" matches. "4.7" is tested before "1.5".
                                if (ps.Contains("4.7"))
                                    psv.SetPlotRotation(plot_settings, PlotRotation.Degrees270);
                                else if (ps.Contains("1.5"))
                                    psv.SetPlotRotation(plot_settings, PlotRotation.Degrees090);
                                else
                                    psv.SetPlotRotation(plot_settings, PlotRotation.Degrees000);

                            }
                        }
                        psv.SetPlotCentered(plot_settings, true);
                        for (int j = 0; j < copy_count; ++j)
                        {
                            PrintLayout(plot_settings, layout.ObjectId, layout.LayoutName, layoutname, i);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Reports the first failure and abandons the remaining entries.
                Util.InfoMsg("알림=>", "SetPlotSettingsAndPrint  Exception2 : " + e.Message);
            }            
        }

        /// <summary>
        /// From the device's canonical media list, picks the paper whose area is closest to
        /// need_layout_size in millimetres. It sets that paper and its rotation on ps and returns
        /// the localized name.
        /// </summary>
        public string SetClosestMediaName(PlotSettings ps, Point2d need_layout_size, bool match_printable_area = true)
        {

            PlotSettingsValidator psv = PlotSettingsValidator.Current;
            psv.SetUseStandardScale(ps, false);
            psv.SetStdScaleType(ps, StdScaleType.ScaleToFit);
            // RefreshLists makes the media list reflect the device already configured on ps.
            psv.RefreshLists(ps);

            StringCollection media_names = psv.GetCanonicalMediaNameList(ps);
            SelectedMedia selected_media = new SelectedMedia { Offset = 0.0D, Name = "", Rotation = PlotRotation.Degrees000 };

            foreach (string canonical_name in media_names)
            {
                double size_x = 0.0D, size_y = 0.0D;
                bool reset_to_canonical_name = true;
                try
                {
                    // The size is read from the localized name first. If the name can't be parsed,
                    // the media is selected and its actual paper size is read instead.
                    // reset_to_canonical_name is then cleared because ps already holds that media.
                    string locale_name = psv.GetLocaleMediaName(ps, canonical_name);
                    Point2d size = GetSizeByLocaleMediaName(locale_name);
                    size_x = size.X;
                    size_y = size.Y;
                }
                catch
                {
                    psv.SetCanonicalMediaName(ps, canonical_name);
                    psv.SetPlotPaperUnits(ps, PlotPaperUnit.Millimeters);
                    size_x = ps.PlotPaperSize.X;
                    size_y = ps.PlotPaperSize.Y;
                    reset_to_canonical_name = false;
                }

                // The rotation becomes 90° when the paper is more than 0.1 short in either
                // direction. Example: 297×420 paper for a 420×297 need gives 297+0.1 < 420, so
                // 90°. The fit check below then passes because 420 ≥ 420 and 297 ≥ 297.
                PlotRotation rotation_type = ((size_x + 0.1 < need_layout_size.X) || (size_y + 0.1 < need_layout_size.Y)) ? PlotRotation.Degrees090 : PlotRotation.Degrees000;
                // Offset is the absolute difference in area, so a larger and a smaller sheet can
                // score equally.
                double offset = Math.Abs((size_x * size_y) - (need_layout_size.X * need_layout_size.Y));

                // Paper that fits neither way is skipped before it can be recorded as the best
                // area match.
                if ((rotation_type == PlotRotation.Degrees090) && ((size_y < need_layout_size.X) || (size_x < need_layout_size.Y)))
                {
                    continue;
                }

                // The nominal full-size area is scored first, so a sheet can win before the
                // printable-area pass.
                if (string.IsNullOrEmpty(selected_media.Name) || offset < selected_media.Offset)
                {
                    selected_media.Update(canonical_name, offset, rotation_type);
                }

                // Selects a media whose name parsed, so that PlotPaperSize and the margins reflect
                // this media.
                if (reset_to_canonical_name)
                {
                    psv.SetCanonicalMediaName(ps, canonical_name);
                    psv.SetPlotPaperUnits(ps, PlotPaperUnit.Millimeters);
                    size_x = ps.PlotPaperSize.X;
                    size_y = ps.PlotPaperSize.Y;
                }

                // Subtracts the margins on both sides to give the printable area scored in the
                // second pass.
                if (match_printable_area == true)
                {
                    size_x = size_x - (ps.PlotPaperMargins.MinPoint.X + ps.PlotPaperMargins.MaxPoint.X);
                    size_y = size_y - (ps.PlotPaperMargins.MinPoint.Y + ps.PlotPaperMargins.MaxPoint.Y);
                }

                offset = Math.Abs((size_x * size_y) - (need_layout_size.X * need_layout_size.Y));

                if (string.IsNullOrEmpty(selected_media.Name) || offset < selected_media.Offset)
                {
                    selected_media.Update(canonical_name, offset, rotation_type);
                    // An area difference under 0.01 ends the search at this media.
                    if (Math.Abs(selected_media.Offset) < 0.01) break;
                }
            }

            // Applies the best media and its rotation, replacing the last media set during the
            // loop.
            psv.SetCanonicalMediaName(ps, selected_media.Name);
            psv.SetPlotRotation(ps, selected_media.Rotation);

            return psv.GetLocaleMediaName(ps, selected_media.Name);
        }

        /// <summary>
        /// Reads two numbers from a name that ends in a parenthesised size. For example, "ISO A3
        /// (420.00 x 297.00 MM)" gives (420, 297). Commas are read as decimal points.
        /// </summary>
        private Point2d GetSizeByLocaleMediaName(string locale_media_name)
        {
            Regex rRegex = new Regex(@"^.+?\((\d+(?:[,.]\d*)?)[^\d]+(\d+(?:[,.]\d*)?)[^\d]+\)$");
            if (!rRegex.IsMatch(locale_media_name))
            {
                // A bare size such as "420 x 297 mm" becomes "temp(420 x 297 mm)", so the same
                // pattern can match it.
                locale_media_name = string.Format("temp({0})", locale_media_name);
            }

            // If even the wrapped name doesn't match, matches[0] throws, and SetClosestMediaName
            // catches that and reads the paper size directly.
            MatchCollection matches = rRegex.Matches(locale_media_name);
            double size_x = System.Convert.ToDouble(matches[0].Groups[1].Value.Replace(",", "."), NumberFormatInfo.InvariantInfo);
            double size_y = System.Convert.ToDouble(matches[0].Groups[2].Value.Replace(",", "."), NumberFormatInfo.InvariantInfo);

            return new Point2d(size_x, size_y);
        }

        /// <summary>
        /// Plots a single entry. A non-empty filename sends the output to that file.
        /// </summary>
        public void PrintLayout(PlotSettings plot_settings, ObjectId layout_id, string layout_name,string filename,int ind)
        {
            // BACKGROUNDPLOT is set to 0 so the plot runs in the foreground and finishes before
            // the next entry starts. The finally restores the saved value after the return or
            // after an error.
            object old_value = ZwSoft.ZwCAD.ApplicationServices.Application.GetSystemVariable("BACKGROUNDPLOT");
            try
            {
                ZwSoft.ZwCAD.ApplicationServices.Application.SetSystemVariable("BACKGROUNDPLOT", 0);
                // A plot already in progress makes this entry fail, and the catch below says so.
                if (PlotFactory.ProcessPlotState != ProcessPlotState.NotPlotting)
                    throw new System.Exception("Sheet Set Progres error");

                using (PlotInfo plot_info = new PlotInfo { Layout = layout_id, OverrideSettings = plot_settings })
                {
                    Print(layout_name, plot_info,filename, ind);
                }
                return;
            }
            catch (System.Exception e)
            {
                // Errors are only shown, so the calling loop goes on to the next copy or entry.
                Util.InfoMsg("알림=>", "PrintLayout  Exception : " + e.Message);
            }
            finally
            {
                ZwSoft.ZwCAD.ApplicationServices.Application.SetSystemVariable("BACKGROUNDPLOT", old_value);
            }
        }

        /// <summary>
        /// Drives the publish engine in a fixed order: BeginPlot, BeginDocument, BeginPage,
        /// graphics generation, EndPage, EndDocument, EndPlot. The dialog's On... calls bracket the
        /// sheet and the plot.
        /// </summary>
        protected void Print(string layout_name, PlotInfo plot_info,string filename, int ind)
        {
            try
            {
                using (PlotInfoValidator validator = new PlotInfoValidator { MediaMatchingPolicy = MatchingPolicy.MatchEnabled })
                {
                    // Checks plot_info against the device with media matching enabled before any
                    // output begins.
                    validator.Validate(plot_info);
                }

                using (PlotEngine engine = PlotFactory.CreatePublishEngine())
                using (var ppd = new PlotProgressDialog(false, 2, true))
                {
                    ppd.set_PlotMsgString(PlotMessageIndex.WindowTitle, "Custom Plot Progress   " + (ind + 1).ToString() + " / " + pdfPreview.Count().ToString());
                    ppd.set_PlotMsgString(PlotMessageIndex.DialogTitle, $"filename : {filename}");
                    ppd.set_PlotMsgString(PlotMessageIndex.CancelJobButtonMessage, "Cancel Shee");
                    ppd.set_PlotMsgString(PlotMessageIndex.StatusMsgString, "Sheet Set Progres:");

                    ppd.LowerPlotProgressRange = 0;
                    ppd.UpperPlotProgressRange = 100;
                    ppd.PlotProgressPos = 0;

                    ppd.OnBeginPlot();
                    engine.BeginPlot(ppd, null);
                    // Plots one copy. Plot-to-file is on exactly when filename is non-empty, and
                    // the output is then written under that name.
                    engine.BeginDocument(plot_info, DocumentName, null, 1, string.IsNullOrEmpty(filename) == false, filename);
                    ppd.OnBeginSheet();

                    ppd.LowerSheetProgressRange = 0;
                    ppd.UpperSheetProgressRange = 100;
                    ppd.SheetProgressPos = 0;

                    using (PlotPageInfo page_info = new PlotPageInfo())
                    {
                        // Each document has only one page, so this page is flagged as the last.
                        engine.BeginPage(page_info, plot_info, true /* Is last page */, null);
                        engine.BeginGenerateGraphics(null);
                        ppd.SheetProgressPos = 50;
                        engine.EndGenerateGraphics(null);
                        engine.EndPage(null);
                    }

                    ppd.SheetProgressPos = 100;
                    ppd.OnEndSheet();

                    engine.EndDocument(null);

                    ppd.PlotProgressPos = 100;
                    ppd.OnEndPlot();
                    engine.EndPlot(null);
                }
            }
            catch (System.Exception e)
            {
                // Validation and plotting errors are shown here and not rethrown, so they never
                // reach the retry in SetPlotSettingsAndPrint.
                Util.InfoMsg("알림=>", "Print  Exception : " + e.Message);
            }
        }
        /// <summary>
        /// Holds the best media found so far. An empty Name means nothing is recorded yet, Offset
        /// is the area difference and Rotation is the rotation chosen with it.
        /// </summary>
        class SelectedMedia
        {
            public string Name = "";
            public double Offset = 0.0D;
            public PlotRotation Rotation = PlotRotation.Degrees000;

            public void Update(string name, double offset, PlotRotation rotation_type)
            {
                this.Name = name;
                this.Offset = offset;
                this.Rotation = rotation_type;
            }
        }
    }
}
