/*
 * Checks the split command, which writes each frame like the picked template, with the entities
 * inside it, to its own drawing in a dwg subfolder. The naming mode chosen in the dialog decides
 * the file names: prefix and counter, texts on two named layers, or texts inside two picked areas.
 * The script gives the template pick, any area picks, then the window corners. The last two tests
 * cover a window holding two templates and an area with no frames; both end in a message and no
 * files.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace dradalix.Tests
{
    /// <summary>apd DWG: every frame like the template, with what lies inside it, to its own drawing file.</summary>
    public class SplitTests
    {
        /// <summary>
        /// Returns the sorted names of what the command wrote. Directory.GetFiles throws if the dwg
        /// folder is absent, so tests that expect nothing written also expect the folder to exist.
        /// </summary>
        static string[] Written(string folder) =>
            Directory.GetFiles(Path.Combine(folder, "dwg")).Select(Path.GetFileName).OrderBy(n => n).ToArray();

        [Fact]
        public void Counter_names_each_polyline_frame_and_keeps_its_own_entities()
        {
            Cad.NewPluginFolder();
            string folder = Cad.Temp(), drawing = Path.Combine(folder, "frames.dwg");
            // a third polyline frame of another colour is no frame like the template
            File.WriteAllText(drawing, File.ReadAllText(Cad.Frames) + "LWPOLYLINE layer=PFRAME color=2 lw=30 closed=1 pts=1000,-500;1420,-500;1420,-203;1000,-203\n");
            // Prefix S with counter 1 in counter mode gives S 001 and S 002 for the two polylines
            // that match the template; the third frame's colour keeps it out.
            Run run = Cad.Host(drawing, "apd DWG\n0,-400\n-50,-600\n1500,-100",
                Cad.Dialog("txtFolder", folder, "txtPrefix", "S", "txtCounter", "1", "cboNaming", 1));
            Assert.Equal(new[] { "S 001.dwg", "S 002.dwg" }, Written(folder));
            string[] texts = Cad.Records(Path.Combine(folder, "dwg", "S 002.dwg"), "TEXT");
            // Only the texts inside the second frame go with it, one of them B-202, and its own
            // frame is its only polyline.
            Assert.Equal(2, texts.Length);
            Assert.Contains(texts, t => t.Contains("text=B-202"));
            Assert.Single(Cad.Records(Path.Combine(folder, "dwg", "S 002.dwg"), "LWPOLYLINE"));
        }

        [Fact]
        public void Layer_texts_name_each_block_frame_after_the_counter()
        {
            Cad.NewPluginFolder();
            string folder = Cad.Temp(), drawing = Path.Combine(folder, "frames.dwg");
            // a frame of another block is no frame like the template; the first frame gets a label on each layer at the
            // place of another and one more elsewhere, and a last frame has no labels
            File.WriteAllText(drawing, File.ReadAllText(Cad.Frames) + "BLOCK name=A2 base=0,0\nLWPOLYLINE closed=1 pts=0,0;594,0;594,420;0,420\nEND\nINSERT block=A2 at=1400,0\n"
                + "TEXT layer=NO at=380,10 h=5 text=DUP\nTEXT layer=NO at=390,100 h=5 text=X\nTEXT layer=NAME at=260,10 h=5 text=DUP\nTEXT layer=NAME at=300,100 h=5 text=Y\n"
                + "INSERT block=A3 layer=FRAME at=1500,-1000\n");
            Run run = Cad.Host(drawing, "apd DWG\n0,100\n-50,-1050\n2100,500",
                Cad.Dialog("txtFolder", folder, "txtCounter", "7", "cboNaming", 0, "txtNumberLayer", "NO", "txtNameLayer", "NAME"));
            // After the counter 7, number-layer texts are joined without a space and name-layer
            // texts with one. The DUP labels at another label's place are dropped. Neither the A2
            // frame nor the unlabelled frame gives a file, and the unlabelled one shows the
            // message.
            Assert.Equal(new[] { "7 A-101X Y PLAN-1.dwg", "7 A-102 PLAN-2.dwg", "7 A-103 PLAN-3.dwg" }, Written(folder));
            Assert.Contains("파일명을 만들수 없습니다.\n레이어명을 다시 확인 바랍니다.", run.Messages);
            string turned = Path.Combine(folder, "dwg", "7 A-103 PLAN-3.dwg");
            // The turned frame's file holds just its frame insert and its two label texts.
            Assert.Single(Cad.Records(turned, "INSERT"));
            Assert.Equal(2, Cad.Records(turned, "TEXT").Length);
        }

        [Fact]
        public void Picked_areas_name_each_block_frame_and_the_turned_one_is_read_upright()
        {
            Cad.NewPluginFolder();
            string folder = Cad.Temp();
            string before = Path.Combine(folder, "before.dwg"), after = Path.Combine(folder, "after.dwg");
            // After the template pick, the areas 370,5 to 415,20 and 250,5 to 365,20 mark where a
            // frame's number and name are read, then the window follows.
            Run run = Cad.Host(Cad.Frames, "SAVEAS " + before + "\napd DWG\n0,100\n370,5\n415,20\n250,5\n365,20\n-50,-50\n1400,500\nSAVEAS " + after,
                Cad.Dialog("txtFolder", folder, "cboNaming", 2));
            Assert.Equal(new[] { "A-101 PLAN-1.dwg", "A-102 PLAN-2.dwg", "A-103 PLAN-3.dwg" }, Written(folder));
            Assert.Empty(run.Messages);
            // the turned frame was read turned upright and left as it was
            Assert.Equal(File.ReadAllText(before), File.ReadAllText(after));
        }

        [Fact]
        public void Two_picked_templates_are_refused()
        {
            Cad.NewPluginFolder();
            string folder = Cad.Temp();
            // The first window, -50,-50 to 1000,500, takes in more than one frame as the template,
            // so the command stops there.
            Run run = Cad.Host(Cad.Frames, "apd DWG\n-50,-50 1000,500\n-50,-50\n1400,500", Cad.Dialog("txtFolder", folder));
            Assert.Equal(new[] { "도곽 객체를 한개만 선택바랍니다.!" }, run.Messages);
            Assert.Empty(Written(folder));
        }

        [Fact]
        public void An_area_without_frames_says_there_is_no_data()
        {
            Cad.NewPluginFolder();
            string folder = Cad.Temp();
            // The window from 2000,2000 to 3000,3000 holds no frame like the template.
            Run run = Cad.Host(Cad.Frames, "apd DWG\n0,100\n2000,2000\n3000,3000", Cad.Dialog("txtFolder", folder));
            Assert.Equal(new[] { "자료 없음 1" }, run.Messages);
            Assert.Empty(Written(folder));
        }
    }
}
