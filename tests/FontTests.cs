/*
 * Runs the font-replace command on small text drawings and checks the saved records. Font writes a
 * drawing to a temporary file, answers the area prompts and the dialog, saves over the same file
 * and returns its lines. The dialog's first choice restyles the texts inside the picked window.
 * The second choice rewrites the font of the drawing's styles and asks for no window.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace dradalix.Tests
{
    /// <summary>ap_fontreplace: "font" restyles the texts in an area, "style" sets every style's font.</summary>
    public class FontTests
    {
        static string[] Font(string drawing, string name)
        {
            Cad.NewPluginFolder();
            string file = Path.Combine(Cad.Temp(), "t.dwg");
            File.WriteAllText(file, drawing);
            // The window from -5,-5 to 60,40 holds IN1 at 0,0 and the two-line MTEXT at 0,30 but
            // not OUT at 200,0. The SAVEAS to the same path lets the test read the result back
            // from the file.
            Cad.Host(file, "ap_fontreplace\n-5,-5\n60,40\nSAVEAS " + file, Cad.Dialog("cboFont", 0, "txtFontName", name));
            return File.ReadAllLines(file);
        }

        const string Texts = "TEXT layer=NO color=1 at=0,0 h=5 text=IN1\nTEXT at=200,0 h=5 text=OUT\n";
        const string TwoLines = "MTEXT layer=NO color=1 at=0,30 h=5 width=50 text=L1\\PL2\n";

        [Fact]
        public void Font_restyles_texts_in_the_area_and_splits_the_mtext()
        {
            string[] saved = Font(Texts + TwoLines, "Gulim");
            Assert.DoesNotContain(saved, l => l.StartsWith("MTEXT"));
            // Each record ends with its text field, so the part after the last '=' is the text;
            // sorting makes the check independent of the order the split lines were written in.
            Assert.Equal(new[] { "IN1", "L1", "L2" }, saved.Where(l => l.Contains("style=Gulim")).Select(l => l.Split('=').Last()).OrderBy(t => t));
            Assert.Contains(saved, l => l.Contains("style=Standard text=OUT"));
            // the restyled texts keep their layer and colour
            Assert.Equal(3, saved.Count(l => l.StartsWith("TEXT layer=NO color=1 ") && l.Contains("style=Gulim")));
        }

        [Fact]
        public void Font_with_an_mtext_first_creates_the_style_it_names()
        {
            // The test expects that putting the MTEXT ahead of the plain texts makes the named
            // style appear as a STYLE record.
            string[] saved = Font(TwoLines + Texts, "NewStyle");
            Assert.Contains(saved, l => l.StartsWith("STYLE name=NewStyle"));
            Assert.Equal(3, saved.Count(l => l.StartsWith("TEXT") && l.Contains("style=NewStyle")));
        }

        [Fact]
        public void Style_sets_the_font_of_every_style_and_keeps_its_character_set()
        {
            Cad.NewPluginFolder();
            string file = Path.Combine(Cad.Temp(), "s.dwg");
            File.WriteAllText(file, "STYLE name=K font=Batang bold=1 italic=1 charset=129 pitch=34\n" + Texts);
            // Index 1 picks the style mode, which takes no window, so the script goes straight
            // from the command to SAVEAS.
            Cad.Host(file, "ap_fontreplace\nSAVEAS " + file, Cad.Dialog("cboFont", 1, "txtFontName", "Gulim"));
            string[] styles = Cad.Records(file, "STYLE");
            // Two styles are expected: K and one more the drawing has without it being written.
            // Both get the new font with bold and italic cleared, while K keeps its charset and
            // pitch.
            Assert.Equal(2, styles.Length);
            Assert.All(styles, s => Assert.Contains("font=Gulim bold=0 italic=0", s));
            Assert.Contains(styles, s => s.Contains("charset=129 pitch=34"));
        }
    }
}
