/*
 * Checks three layout commands on drawings built from plain text records. They merge every drawing
 * of a folder side by side, explode a turned and scaled block reference, and line picked frames up
 * from a base point. Each test writes or loads the input, drives the command through scripted
 * prompt answers and dialog fields, saves to a new file and reads records back. The last test
 * saves before and after a cancelled run and compares the two files whole.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace dradalix.Tests
{
    /// <summary>apdu DWGU merges a folder's drawings, EXP explodes, apm lines frames up.</summary>
    public class MergeTests
    {
        [Fact]
        public void A_folder_merges_side_by_side_and_the_explode_leaves_no_references()
        {
            Cad.NewPluginFolder();
            string folder = Cad.Temp(), saved = Path.Combine(Cad.Temp(), "merged.dwg");
            File.WriteAllText(Path.Combine(folder, "a.dwg"), "LWPOLYLINE closed=1 pts=0,0;100,0;100,50;0,50\nTEXT at=10,10 h=5 text=AAA\n");
            File.WriteAllText(Path.Combine(folder, "b.dwg"), "CIRCLE at=30,30 r=30\nTEXT at=5,5 h=5 text=BBB\n");
            // A file in the folder that is not a drawing must be skipped rather than merged.
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a drawing");
            Cad.Host(null, "apdu DWGU\n0,0\n-10,-10 1000,1000\nSAVEAS " + saved, Cad.Dialog("txtFolder", folder));
            // This skips past the second END line, so only the records after both block
            // definitions, one per merged drawing, are checked.
            string[] model = File.ReadAllLines(saved).SkipWhile(l => !l.StartsWith("END")).Skip(1).SkipWhile(l => !l.StartsWith("END")).Skip(1).ToArray();
            Assert.DoesNotContain(model, l => l.StartsWith("INSERT"));
            // Either order is accepted, and both expected positions put the second drawing 100
            // units past the first one's right edge. a spans x 0..100, so b's text at 5,5 lands at
            // 205,5; b spans 0..60, so a's text at 10,10 lands at 170,10.
            bool aFirst = model.Any(l => l.Contains("at=10,10") && l.Contains("AAA")) && model.Any(l => l.Contains("at=205,5") && l.Contains("BBB"));
            bool bFirst = model.Any(l => l.Contains("at=5,5") && l.Contains("BBB")) && model.Any(l => l.Contains("at=170,10") && l.Contains("AAA"));
            Assert.True(aFirst || bFirst, string.Join("\n", model));
        }

        [Fact]
        public void Explode_puts_a_turned_scaled_block_where_it_showed()
        {
            Cad.NewPluginFolder();
            string drawing = Path.Combine(Cad.Temp(), "b.dwg"), saved = drawing + ".out";
            // a circle, which does not explode, is selected with the block and stays as it is
            File.WriteAllText(drawing, "BLOCK name=B base=0,0\nLWPOLYLINE pts=0,0;10,0;10,5\nTEXT at=1,1 h=2 text=T\nEND\nCIRCLE at=50,50 r=2\nINSERT block=B at=100,100 scale=2,2 rot=90\n");
            Cad.Host(drawing, "EXP\n0,0 200,200\nSAVEAS " + saved);
            // Only block B's definition comes before the first END, so what remains is model
            // space.
            string[] model = File.ReadAllLines(saved).SkipWhile(l => !l.StartsWith("END")).Skip(1).ToArray();
            Assert.Equal(3, model.Length);
            Assert.StartsWith("CIRCLE", model[0]);
            // Point 10,5 is scaled by 2 to 20,10, turned 90 degrees to -10,20 and moved by 100,100
            // to 90,120. The text at 1,1 becomes 98,102 the same way, with its height doubled to
            // 4.
            Assert.Contains("pts=100,100;100,120;90,120", model[1]);
            Assert.Contains("at=98,102 h=4 rot=90", model[2]);
        }

        [Fact]
        public void Apm_lines_frames_and_their_texts_up_from_the_point()
        {
            Cad.NewPluginFolder();
            string saved = Path.Combine(Cad.Temp(), "lined.dwg");
            // The answers are the base point, two frame picks and an empty line that ends the
            // picking.
            Cad.Host(Cad.Frames, "apm\n0,1000\n0,100\n500,100\n\nSAVEAS " + saved);
            string[] inserts = Cad.Records(saved, "INSERT"), texts = Cad.Records(saved, "TEXT");
            Assert.Contains(inserts, l => l.Contains("at=0,1000 "));
            // The second frame lands 1420 to the right, and its number text keeps the same 380,10
            // offset from the insert as the first one's.
            Assert.Contains(inserts, l => l.Contains("at=1420,1000 "));
            Assert.Contains(texts, l => l.Contains("at=380,1010 ") && l.Contains("A-101"));
            Assert.Contains(texts, l => l.Contains("at=1800,1010 ") && l.Contains("A-102"));
            // An insert stays at 1000,420, where no pick was made.
            Assert.Contains(inserts, l => l.Contains("at=1000,420 "));
        }

        [Fact]
        public void Cancelling_the_frame_pick_of_apm_changes_nothing()
        {
            Cad.NewPluginFolder();
            string before = Path.Combine(Cad.Temp(), "before.dwg"), after = before + ".after";
            // The empty line right after the base point ends picking with no frame chosen, so the
            // two saved files must match exactly.
            Cad.Host(Cad.Frames, "SAVEAS " + before + "\napm\n0,1000\n\nSAVEAS " + after);
            Assert.Equal(File.ReadAllText(before), File.ReadAllText(after));
        }
    }
}
