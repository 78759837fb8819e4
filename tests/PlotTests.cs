/*
 * Checks the plotting command in its PDF and printer modes: the template frame is picked first,
 * then a window, and each frame like the template becomes a sheet. PDF sheets are read from the
 * pdf subfolder of the chosen folder, and printer sheets from the host output split at PLOT lines.
 * The settings file can switch plotting to sending command lines instead. The last test checks
 * that a paper the device lacks ends the run with one error message and no sheets.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace dradalix.Tests
{
    /// <summary>apd PDF / apd PRINT: each frame like the template plotted as its own sheet.</summary>
    public class PlotTests
    {
        /// <summary>
        /// These are the template pick at 0,100, then the window corners that take in all three
        /// frames of the shared drawing.
        /// </summary>
        const string BlockFrames = "0,100\n-50,-50\n1400,500";

        [Fact]
        public void Pdf_writes_one_sheet_a_frame_with_its_window_scale_and_turn()
        {
            Cad.NewPluginFolder();
            string folder = Cad.Temp(), drawing = Path.Combine(folder, "frames.dwg");
            // a second frame on the first one's corner, then one more frame
            File.WriteAllText(drawing, File.ReadAllText(Cad.Frames) + "INSERT block=A3 layer=FRAME at=0,0\nINSERT block=A3 layer=FRAME at=0,-1000\n");
            Run run = Cad.Host(drawing, "apd PDF\n0,100\n-50,-1050\n1400,500", Cad.Dialog("txtFolder", folder, "txtPrefix", "P", "txtMargin", "10"));
            Assert.Empty(run.Messages);
            string[] sheets = Directory.GetFiles(Path.Combine(folder, "pdf")).OrderBy(f => f).ToArray();
            // Five frames give four sheets, because the frame placed on the first one's corner
            // gives no sheet of its own. Names take the prefix, a space and a three-digit number.
            Assert.Equal(new[] { "P 001.pdf", "P 002.pdf", "P 003.pdf", "P 004.pdf" }, sheets.Select(Path.GetFileName));
            string first = File.ReadAllText(sheets[0]), turned = File.ReadAllText(sheets[2]);
            Assert.Contains("DEVICE DWG To PDF.pc3", first);
            Assert.Contains("PAPER ISO A3 (420.00 x 297.00 mm)", first);
            Assert.Contains("WINDOW 0,0 420,297", first);
            Assert.Contains("SCALE 1:1.1", first);
            Assert.Contains("ROTATION 0", first);
            Assert.Contains("TEXT NO A-101", first);
            Assert.DoesNotContain("A-102", first);
            // The turned frame's window is 297 wide and 420 tall, and its sheet is plotted with a
            // 90 degree rotation.
            Assert.Contains("WINDOW 1000,0 1297,420", turned);
            Assert.Contains("ROTATION 90", turned);
            Assert.Contains("TEXT NAME PLAN-3", turned);
            // The frame 1000 below the first gives a window of the same size moved down.
            Assert.Contains("WINDOW 0,-1000 420,-703", File.ReadAllText(sheets[3]));
        }

        [Fact]
        public void Print_puts_a_sheet_a_frame_on_the_printer_fitted()
        {
            Cad.NewPluginFolder();
            Run run = Cad.Host(Cad.Frames, "apd PRINT\n" + BlockFrames, Cad.Dialog("cboDevice", "Office Laser Printer", "chkFit", true));
            // Each sheet's output follows a PLOT line, so the part before the first one is
            // dropped.
            string[] sheets = Regex.Split(run.Output, "\nPLOT\n").Skip(1).ToArray();
            Assert.Equal(3, sheets.Length);
            Assert.All(sheets, s => Assert.Contains("DEVICE Office Laser Printer", s));
            Assert.All(sheets, s => Assert.Contains("SCALE FIT", s));
            // Sheets come in frame order, so the second one carries A-102.
            Assert.Contains("TEXT NO A-102", sheets[1]);
        }

        [Fact]
        public void Lisp_mode_sends_a_plot_command_a_frame()
        {
            string plugin = Cad.NewPluginFolder();
            // Changing PLOT=API to PLOT=LISP in the settings file switches plotting to -PLOT
            // command lines written to the output.
            File.WriteAllText(plugin + "Configinput.ini", File.ReadAllText(plugin + "Configinput.ini").Replace("PLOT=API", "PLOT=LISP"));
            string folder = Cad.Temp();
            Run run = Cad.Host(Cad.Frames, "apd PDF\n" + BlockFrames, Cad.Dialog("txtFolder", folder));
            string[] plots = run.Output.Split('\n').Where(l => l.StartsWith("(command \"-PLOT\"")).ToArray();
            Assert.Equal(3, plots.Length);
            // The second frame's window runs from 500,0 to 920,297 at 1:1.
            Assert.Contains("\"500,0\" \"920,297\" \"1=1.00\"", plots[1]);
            // In this mode no PDF file may be written, whether or not the pdf folder exists.
            Assert.False(Directory.Exists(Path.Combine(folder, "pdf")) && Directory.GetFiles(Path.Combine(folder, "pdf")).Any());
        }

        [Fact]
        public void A_paper_the_device_lacks_ends_in_an_error_and_plots_nothing()
        {
            Cad.NewPluginFolder();
            string folder = Cad.Temp();
            Run run = Cad.Host(Cad.Frames, "apd PDF\n" + BlockFrames, Cad.Dialog("txtFolder", folder, "cboPaper", "Letter (8.50 x 11.00 Inches)"));
            Assert.Equal(new[] { "SetPlotSettingsAndPrint  Exception2 : eInvalidInput" }, run.Messages);
            // GetFiles throws on a missing folder, so the test also expects the pdf folder to be
            // created before the failure.
            Assert.Empty(Directory.GetFiles(Path.Combine(folder, "pdf")));
        }
    }
}
