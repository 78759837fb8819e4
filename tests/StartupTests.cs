/*
 * Checks what happens on load and for the small commands. The tests cover the greetings, the
 * automatic menu load and layer creation, and the licence check that gates plotting, splitting and
 * merging. They also cover menu loading and unloading through the loadcuix.txt flag, the sample,
 * help, the vendor page, the progress window and the DES helper. Most tests start from a new
 * plugin folder, run a command script on the shared frames drawing and read the output, the
 * messages or saved records. The Explorer helper puts a shell script on PATH to catch what a
 * command opens.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace dradalix.Tests
{
    /// <summary>Loading, dradalix, the licence gate, the menu commands, the sample, help and the small commands.</summary>
    public class StartupTests
    {
        /// <summary>
        /// Every gated command shows this refusal when no valid licence is found, and the tests
        /// compare it as a whole.
        /// </summary>
        const string Refusal = "관리자오트플롯에서 로그인을 하셔야 사용할수 있습니다.";

        [Fact]
        public void Loading_greets_and_setconfig_answers()
        {
            Run run = Cad.Host(Cad.Frames, "setconfig");
            Assert.Contains("Hello ZWCad alnono1!", run.Output);
            Assert.Contains("Hello ZWCad m_setconfig!", run.Output);
        }

        [Fact]
        public void Dradalix_loads_the_menu_once_creates_the_layers_and_reads_the_help_index()
        {
            string plugin = Cad.NewPluginFolder(), saved = plugin + "out.dwg";
            Cad.Help = "apd=3\n";
            // Loading already runs dradalix unless the registry says open is no, so this second
            // run must not queue the menu again.
            Run run = Cad.Host(Cad.Frames, "dradalix\nSAVEAS " + saved);
            // the path is quoted, and file dialogs come back on once the menu is loaded
            Assert.Single(run.Output.Split('\n'), l => l == "_.cuiload \"" + plugin + "dradalix.cuix\" (setvar \"FILEDIA\" 1) ");
            Assert.Equal("yes", File.ReadAllText(plugin + "loadcuix.txt"));
            foreach (string layer in new[] { "ASLAYER", "ASLAYER2", "BLOCKSCAN", "BLOCKMAKE", "DEFPOINTS" })
                Assert.Contains(Cad.Records(saved, "LAYER"), l => l.StartsWith("LAYER name=" + layer + " "));
            // The help index given to the host is expected back verbatim in Help.helpdata.
            Assert.Equal("apd=3\n", Help.helpdata);
            Assert.Empty(run.Messages);
        }

        [Fact]
        public void Dradalix_does_nothing_when_open_is_no()
        {
            string plugin = Cad.NewPluginFolder(), saved = plugin + "out.dwg";
            // The value is written under the current user's SOFTWARE\dradalix key before the host
            // starts, so the load sees it.
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\dradalix").SetValue("open", "no");
            Run run = Cad.Host(Cad.Frames, "SAVEAS " + saved);
            Assert.DoesNotContain("_.cuiload", run.Output);
            Assert.DoesNotContain(Cad.Records(saved, "LAYER"), l => l.StartsWith("LAYER name=ASLAYER "));
        }

        [Fact]
        public void Without_a_licence_file_every_gated_command_refuses()
        {
            Cad.NewPluginFolder();
            Run run = Cad.Host(Cad.Frames, "ap_pdf\nap_dwg\nap_dwgu\nap_print");
            // The new plugin folder has no lic.txt, so each of the four commands shows the same
            // refusal once.
            Assert.Equal(Enumerable.Repeat(Refusal, 4), run.Messages);
        }

        [Fact]
        public void A_licence_file_that_does_not_decrypt_is_refused_after_the_checks_message()
        {
            string plugin = Cad.NewPluginFolder();
            File.WriteAllText(plugin + "lic.txt", "not a licence");
            Run run = Cad.Host(Cad.Frames, "ap_dwg");
            // The check's own box shows at start-up and again at ap_dwg, then the refusal.
            Assert.Equal(3, run.Messages.Count);
            Assert.Equal(run.Messages[0], run.Messages[1]);
            Assert.Equal(Refusal, run.Messages[2]);
        }

        [Fact]
        public void Ap_menu_queues_the_menu_load_again()
        {
            string plugin = Cad.NewPluginFolder();
            Run run = Cad.Host(Cad.Frames, "ap_menu");
            // One cuiload comes from loading and the second from ap_menu.
            Assert.Equal(2, run.Output.Split('\n').Count(l => l.StartsWith("_.cuiload ")));
            Assert.Equal("yes", File.ReadAllText(plugin + "loadcuix.txt"));
        }

        [Fact]
        public void Ap_unmenu_queues_the_unload_and_empties_loadcuix()
        {
            string plugin = Cad.NewPluginFolder();
            Run run = Cad.Host(Cad.Frames, "ap_unmenu");
            Assert.Contains("_.cuiunload \"" + plugin + "dradalix.cuix\" (setvar \"FILEDIA\" ", run.Output);
            Assert.Equal("", File.ReadAllText(plugin + "loadcuix.txt"));
        }

        [Fact]
        public void Bml_loads_the_partial_menu_unless_loadcuix_says_yes()
        {
            string plugin = Cad.NewPluginFolder();
            Run run = Cad.Host(Cad.Frames, "bml\nap_unmenu\nbml");
            // The first bml finds loadcuix saying yes and does nothing. After ap_unmenu empties
            // it, the second bml loads the partial menu, so the line appears once and after the
            // unload.
            Assert.Single(run.Output.Split('\n'), l => l == "LoadPartialMenu " + plugin + "dradalix.cuix");
            Assert.True(run.Output.IndexOf("LoadPartialMenu") > run.Output.IndexOf("_.cuiunload"));
        }

        [Fact]
        public void Ap_sample_opens_the_shipped_a3_frame()
        {
            string plugin = Cad.NewPluginFolder();
            Cad.Host(Cad.Frames, "ap_sample\nSAVEAS " + plugin + "out.dwg");
            // The sample holds exactly one A3 frame insert at the origin, with default layer,
            // colour, weight, scale and rotation.
            Assert.Equal(new[] { "INSERT layer=0 color=256 lw=-1 block=A3 at=0,0 scale=1,1,1 rot=0" }, Cad.Records(plugin + "out.dwg", "INSERT"));
        }

        [Fact]
        public void Ap_sample_without_the_sample_says_so()
        {
            string plugin = Cad.NewPluginFolder();
            // Deleting the sample drawing from the plugin folder makes the command show its
            // not-found message.
            File.Delete(plugin + "A3샘플폼.dwg");
            Assert.Equal(new[] { "파일이 존재하지 않습니다." }, Cad.Host(Cad.Frames, "ap_sample").Messages);
        }

        /// <summary>Runs the command with an explorer.exe on PATH that writes down what it was asked to open.</summary>
        static string Explorer(string command, Action<string> setup)
        {
            string plugin = Cad.NewPluginFolder(), bin = Cad.Temp(), log = Path.Combine(bin, "opened");
            // The fake explorer is a shell script that writes its arguments to the log, so the
            // test sees what was opened without starting anything.
            File.WriteAllText(Path.Combine(bin, "explorer.exe"), "#!/bin/sh\necho \"$*\" > " + log + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "explorer.exe")).WaitForExit();
            setup(plugin);
            string path = Environment.GetEnvironmentVariable("PATH");
            // The colon separator and chmod assume a Unix host. The fake's folder goes first so it
            // is found before any real explorer.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                Cad.Host(Cad.Frames, command);
                // The command may start explorer without waiting, so the log is polled up to 100
                // times at 50 ms, five seconds in all. Null means nothing was opened.
                for (int i = 0; i < 100 && !File.Exists(log); i++) Thread.Sleep(50);
                return File.Exists(log) ? File.ReadAllText(log).Trim() : null;
            }
            finally
            {
                // PATH is put back even if the host throws, so later tests find the usual
                // programs.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void Ap_help_opens_the_help_pdf()
        {
            string pdf = null;
            // The setup creates the help PDF in the plugin folder and keeps its path to compare
            // with what was opened.
            string opened = Explorer("ap_help", plugin => File.WriteAllText(pdf = plugin + "sasacaphelp.pdf", "%PDF"));
            Assert.Equal(pdf, opened);
        }

        [Fact]
        public void Belbelor_opens_the_vendors_page()
        {
            Assert.Equal("https://www.cadvendor.example", Explorer("belbelor", p => { }));
        }

        [Fact]
        public void Mplot5_alone_plots_nothing_and_closes_its_progress_window_each_time()
        {
            Cad.NewPluginFolder();
            Run run = Cad.Host(Cad.Frames, "MPLOT5\nMPLOT5");
            Assert.DoesNotContain("\nPLOT\n", run.Output);
            Assert.Empty(run.Messages);
            // Neither of the two runs may leave a visible progress form behind.
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is FmProgress && f.Visible);
        }

        [Fact]
        public void Desdll_gives_back_what_it_encrypted_and_nothing_for_other_input()
        {
            var des = new DESDll();
            // Encrypting and then decrypting with the same key must return the original text,
            // non-ASCII characters included.
            Assert.Equal("도면 A-101", des.ende("de", "k3y!k3y!", des.ende("en", "k3y!k3y!", "도면 A-101")));
            // Input that is not ciphertext decrypts to an empty string rather than throwing.
            Assert.Equal("", des.ende("de", "k3y!k3y!", "not encrypted"));
        }
    }
}
