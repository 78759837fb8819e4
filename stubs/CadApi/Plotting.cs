// Stand-in for the CAD program's plotting API. The devices are a table here, and the plot engine is a plain
// renderer: a sheet is written as text (device, paper, window, scale, rotation, one line an entity in the window).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.PlottingServices;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public enum PlotType { Display, Extents, Limits, View, Window, Layout }
    public enum StdScaleType { ScaleToFit, StdScale1To1 }
    public enum PlotPaperUnit { Inches, Millimeters, Pixels }
    public enum PlotRotation { Degrees000, Degrees090, Degrees180, Degrees270 }

    public struct CustomScale
    {
        public CustomScale(double numerator, double denominator) { Numerator = numerator; Denominator = denominator; }
        public double Numerator { get; }
        public double Denominator { get; }
    }

    public class PlotSettings : DBObject
    {
        internal string device = "None";
        internal string media = "";
        internal string styleSheet = "";
        internal PlotType plotType = PlotType.Extents;
        internal Extents2d window;
        internal bool useStandardScale = true, centered;
        internal StdScaleType stdScale = StdScaleType.ScaleToFit;
        internal CustomScale customScale = new CustomScale(1, 1);
        internal PlotPaperUnit units = PlotPaperUnit.Millimeters;
        internal PlotRotation rotation;
        internal Point2d origin;

        public PlotSettings(bool modelType) { ModelType = modelType; }
        public bool ModelType { get; private set; }
        public bool PrintLineweights { get; set; }

        public void CopyFrom(DBObject source)
        {
            var s = (PlotSettings)source;
            device = s.device; media = s.media; styleSheet = s.styleSheet; plotType = s.plotType; window = s.window;
            useStandardScale = s.useStandardScale; stdScale = s.stdScale; customScale = s.customScale; centered = s.centered;
            units = s.units; rotation = s.rotation; origin = s.origin; ModelType = s.ModelType; PrintLineweights = s.PrintLineweights;
        }

        internal PlotDevices.Paper Paper => PlotDevices.PapersOf(device).FirstOrDefault(p => p.Canonical == media);
        public Point2d PlotPaperSize => Paper == null ? Point2d.Origin : new Point2d(Paper.Width, Paper.Height);
        public Extents2d PlotPaperMargins
        {
            get { double m = PlotDevices.Margin(device); return new Extents2d(m, m, m, m); }
        }
    }

    public class Layout : PlotSettings
    {
        internal Layout(string name, bool modelType) : base(modelType) { LayoutName = name; }
        public string LayoutName { get; set; }
    }

    public class PlotSettingsValidator
    {
        public static PlotSettingsValidator Current { get; } = new PlotSettingsValidator();

        public StringCollection GetPlotDeviceList() => Collection(PlotDevices.Names);
        public StringCollection GetPlotStyleSheetList() => Collection(PlotDevices.StyleSheets);
        public StringCollection GetCanonicalMediaNameList(PlotSettings ps) => Collection(PlotDevices.PapersOf(ps.device).Select(p => p.Canonical));

        public string GetLocaleMediaName(PlotSettings ps, string canonicalName) =>
            PlotDevices.PapersOf(ps.device).FirstOrDefault(p => p.Canonical == canonicalName)?.Locale ?? throw new Runtime.Exception("eInvalidInput");

        /// <summary>Refuses a device or paper that the device list does not hold; a null paper keeps the current one or takes the first.</summary>
        public void SetPlotConfigurationName(PlotSettings ps, string plotConfigurationName, string mediaName)
        {
            if (!PlotDevices.Names.Contains(plotConfigurationName)) throw new Runtime.Exception("eInvalidInput");
            var papers = PlotDevices.PapersOf(plotConfigurationName);
            string media = mediaName ?? (papers.Any(p => p.Canonical == ps.media) ? ps.media : papers[0].Canonical);
            if (!papers.Any(p => p.Canonical == media)) throw new Runtime.Exception("eInvalidInput");
            ps.device = plotConfigurationName;
            ps.media = media;
        }

        public void SetCanonicalMediaName(PlotSettings ps, string mediaName) => SetPlotConfigurationName(ps, ps.device, mediaName);
        public void SetCurrentStyleSheet(PlotSettings ps, string styleSheetName) { ps.styleSheet = styleSheetName; }
        public void SetPlotType(PlotSettings ps, PlotType type) { ps.plotType = type; }
        public void SetPlotWindowArea(PlotSettings ps, Extents2d window) { ps.window = window; }
        public void SetPlotOrigin(PlotSettings ps, Point2d origin) { ps.origin = origin; }
        public void SetUseStandardScale(PlotSettings ps, bool useStandard) { ps.useStandardScale = useStandard; }
        public void SetStdScaleType(PlotSettings ps, StdScaleType scaleType) { ps.stdScale = scaleType; }
        public void SetCustomPrintScale(PlotSettings ps, CustomScale scale) { ps.customScale = scale; }
        public void SetPlotCentered(PlotSettings ps, bool isCentered) { ps.centered = isCentered; }
        public void SetPlotPaperUnits(PlotSettings ps, PlotPaperUnit units) { ps.units = units; }
        public void SetPlotRotation(PlotSettings ps, PlotRotation rotation) { ps.rotation = rotation; }
        // The device table does not change while the host runs.
        public void RefreshLists(PlotSettings ps) { }

        static StringCollection Collection(IEnumerable<string> items)
        {
            var c = new StringCollection();
            c.AddRange(items.ToArray());
            return c;
        }
    }

    /// <summary>The stand-in's plot devices: a PDF writer and one printer, each with the ISO A4 to A0 papers.</summary>
    static class PlotDevices
    {
        internal class Paper
        {
            internal string Locale, Canonical;
            internal double Width, Height;
        }

        internal const string Pdf = "DWG To PDF.pc3";
        internal static readonly string[] Names = { Pdf, "Office Laser Printer" };
        internal static readonly string[] StyleSheets = { "monochrome.ctb", "acad.ctb", "grayscale.ctb" };
        static readonly List<Paper> Iso = new[] { new[] { 4, 297, 210 }, new[] { 3, 420, 297 }, new[] { 2, 594, 420 }, new[] { 1, 841, 594 }, new[] { 0, 1189, 841 } }.Select(a =>
        {
            string size = string.Format(CultureInfo.InvariantCulture, "{0:0.00} x {1:0.00}", a[1], a[2]);
            return new Paper { Locale = "ISO A" + a[0] + " (" + size + " mm)", Canonical = "ISO_A" + a[0] + "_(" + size.Replace(' ', '_') + "_MM)", Width = a[1], Height = a[2] };
        }).ToList();

        internal static List<Paper> PapersOf(string device) => Names.Contains(device) ? Iso : new List<Paper>();
        internal static double Margin(string device) => device == Pdf ? 0 : 5;
    }
}

namespace ZwSoft.ZwCAD.PlottingServices
{
    public enum ProcessPlotState { NotPlotting, ForegroundPlotting, BackgroundPlotting }
    public enum MatchingPolicy { MatchDisabled, MatchEnabled, MatchEnabledCustom, MatchEnabledTmpCustom }
    public enum PlotMessageIndex { DialogTitle, CancelJobButtonMessage, CancelSheetButtonMessage, SheetSetProgressCaption, SheetProgressCaption, StatusMsgString, WindowTitle }

    public class PlotInfo : IDisposable
    {
        public ObjectId Layout { get; set; }
        public PlotSettings OverrideSettings { get; set; }
        public void Dispose() { }
    }

    public class PlotInfoValidator : IDisposable
    {
        public MatchingPolicy MediaMatchingPolicy { get; set; }

        /// <summary>
        /// Only checks that a layout is set and that the override settings name a paper from the
        /// device table. MediaMatchingPolicy is stored but never read here, unlike the real
        /// validator, which matches the requested media by that policy.
        /// </summary>
        public void Validate(PlotInfo info)
        {
            if (info.Layout.IsNull || info.OverrideSettings?.Paper == null) throw new Runtime.Exception("eInvalidPlotInfo");
        }

        public void Dispose() { }
    }

    public class PlotPageInfo : IDisposable
    {
        public void Dispose() { }
    }

    /// <summary>The plot progress window; the stand-in shows nothing, so its texts and positions go unused.</summary>
    public class PlotProgressDialog : IDisposable
    {
        public PlotProgressDialog(bool isPreview, int numberOfSheets, bool showCancelSheetButton) { }
        public void set_PlotMsgString(PlotMessageIndex index, string value) { }
        public int LowerPlotProgressRange { get; set; }
        public int UpperPlotProgressRange { get; set; }
        public int PlotProgressPos { get; set; }
        public int LowerSheetProgressRange { get; set; }
        public int UpperSheetProgressRange { get; set; }
        public int SheetProgressPos { get; set; }
        public void OnBeginPlot() { }
        public void OnBeginSheet() { }
        public void OnEndSheet() { }
        public void OnEndPlot() { }
        public void Dispose() { }
    }

    public static class PlotFactory
    {
        public static ProcessPlotState ProcessPlotState { get; internal set; }
        public static PlotEngine CreatePublishEngine() => new PlotEngine();
    }

    /// <summary>Renders each sheet as text: to its file when plotted to a file, else to the command line.</summary>
    public class PlotEngine : IDisposable
    {
        PlotInfo info;
        bool toFile;
        string fileName;
        readonly StringBuilder sheet = new StringBuilder();

        public void BeginPlot(PlotProgressDialog plotProgress, object parameters) { PlotFactory.ProcessPlotState = ProcessPlotState.ForegroundPlotting; }

        /// <summary>
        /// The copies count is ignored, and a single sheet text is written whatever its value. The
        /// real engine plots that many copies.
        /// </summary>
        public void BeginDocument(PlotInfo plotInfo, string documentName, object parameters, int copies, bool plotToFile, string fileName)
        {
            info = plotInfo;
            toFile = plotToFile;
            this.fileName = fileName;
        }

        public void BeginPage(PlotPageInfo pageInfo, PlotInfo plotInfo, bool lastPage, object parameters) { info = plotInfo; }

        /// <summary>
        /// The sheet always lists the entities inside the window area, whatever the plot type is
        /// set to. The real engine plots the area that the plot type names, such as extents,
        /// display or layout.
        /// </summary>
        public void BeginGenerateGraphics(object parameters)
        {
            PlotSettings ps = info.OverrideSettings;
            var inv = CultureInfo.InvariantCulture;
            Point2d a = ps.window.MinPoint, b = ps.window.MaxPoint;
            sheet.Clear();
            sheet.AppendLine("DEVICE " + ps.device);
            sheet.AppendLine("PAPER " + ps.Paper.Locale);
            sheet.AppendLine(string.Format(inv, "WINDOW {0},{1} {2},{3}", a.X, a.Y, b.X, b.Y));
            sheet.AppendLine(!ps.useStandardScale ? string.Format(inv, "SCALE {0}:{1}", ps.customScale.Numerator, ps.customScale.Denominator)
                : ps.stdScale == StdScaleType.ScaleToFit ? "SCALE FIT" : "SCALE 1:1");
            sheet.AppendLine("ROTATION " + ((int)ps.rotation * 90));
            sheet.AppendLine("STYLE " + ps.styleSheet);
            Database db = info.Layout.obj.db;
            foreach (Entity e in Editor.Selectable(db).Where(e => Editor.Inside(e, new Point3d(a.X, a.Y, 0), new Point3d(b.X, b.Y, 0))))
                sheet.AppendLine(e.DxfName + " " + e.Layer + (e is DBText t ? " " + t.TextString : e is MText m ? " " + m.Text.Replace("\r\n", " ") : e is BlockReference r ? " " + r.Name : ""));
        }

        public void EndGenerateGraphics(object parameters) { }
        public void EndPage(object parameters) { }

        public void EndDocument(object parameters)
        {
            if (toFile) File.WriteAllText(fileName, sheet.ToString());
            else Console.Write("\nPLOT\n" + sheet);
        }

        public void EndPlot(object parameters) { PlotFactory.ProcessPlotState = ProcessPlotState.NotPlotting; }

        public void Dispose() { PlotFactory.ProcessPlotState = ProcessPlotState.NotPlotting; }
    }
}
