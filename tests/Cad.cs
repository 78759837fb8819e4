using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dradalix.Tests
{
    /// <summary>What one run of the host printed, and the message boxes it showed.</summary>
    public class Run
    {
        public string Output;
        public List<string> Messages = new List<string>();
    }

    /// <summary>Starts the host stand-in in-process with the plug-in, types the input, and answers its dialogs.</summary>
    public static class Cad
    {
        /// <summary>
        /// Four levels above the test binaries' folder, the base from which the example drawing is
        /// found.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        public static readonly string Frames = Path.Combine(Root, "example", "frames.dwg");
        /// <summary>
        /// The text the local server returns for /help.txt. It is read on every request, so a test
        /// can set it before Host and the plug-in will fetch the new text.
        /// </summary>
        public static string Help = "";
        /// <summary>
        /// Runs once, when this class is first used, so every plug-in folder's config points at
        /// this single server.
        /// </summary>
        static readonly int port = StartHelpServer();

        /// <summary>A fresh plug-in folder holding the shipped files, its help index served on this machine, set as the registry path.</summary>
        public static string NewPluginFolder()
        {
            // Copies the template drawing and writes the config with its help URL moved from port
            // 8000 to the test server's port. The path returned and the path stored in the
            // registry both end in "/".
            string dir = Temp();
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            File.Copy(Path.Combine(bin, "A3샘플폼.dwg"), Path.Combine(dir, "A3샘플폼.dwg"));
            File.WriteAllText(Path.Combine(dir, "Configinput.ini"),
                File.ReadAllText(Path.Combine(bin, "Configinput.ini")).Replace("http://127.0.0.1:8000/", "http://127.0.0.1:" + port + "/"));
            // Passing false means no exception is thrown when the key does not exist yet, so the
            // first run starts clean too.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\dradalix", false);
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\dradalix").SetValue("path", dir + "/");
            return dir + "/";
        }

        public static string Temp()
        {
            // The "N" format gives 32 hex digits with no dashes, so each call makes a new empty
            // folder.
            string dir = Path.Combine(Path.GetTempPath(), "dradalix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Sets the export dialog's fields by control name, then presses OK.</summary>
        public static Action<Form> Dialog(params object[] nameValue) => f =>
        {
            for (int i = 0; i < nameValue.Length; i += 2)
            {
                Control c = f.Controls.Find((string)nameValue[i], true)[0];
                object v = nameValue[i + 1];
                if (c is CheckBox cb) cb.Checked = (bool)v;
                else if (c is ComboBox co && v is int n) co.SelectedIndex = n;
                else c.Text = (string)v;
            }
            ((Button)f.AcceptButton).PerformClick();
        };

        /// <summary>
        /// Presses the form's cancel button, so it assumes the dialog has one.
        /// </summary>
        public static readonly Action<Form> Cancel = f => ((Button)f.CancelButton).PerformClick();

        /// <summary>Runs the host on the drawing with the start-up command dradalix and these lines typed; each export
        /// dialog gets the next answer, each message box is read and closed.</summary>
        public static Run Host(string drawing, string input, params Action<Form>[] answers)
        {
            var run = new Run();
            // Answers are used in order, one for each export dialog that appears. An extra dialog
            // makes Dequeue throw because the queue is empty.
            var dialogs = new Queue<Action<Form>>(answers);
            // Reads the message box's private text field by reflection. If that nested type is not
            // found, GetType returns null and this line throws before the host starts.
            FieldInfo text = typeof(MessageBox).Assembly.GetType("System.Windows.Forms.MessageBox+MessageBoxForm").GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            // A WinForms timer ticks only while messages are pumped. The host's DoEvents and the
            // modal loops of dialogs and message boxes let it run while the plug-in waits on a
            // dialog.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Iterates over a copy of the list, because closing a message box changes
                // OpenForms during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (f is FormSelExport && f.Visible)
                        dialogs.Dequeue()(f);
                    else if (text.DeclaringType.IsInstanceOfType(f) && f.Visible)
                    {
                        run.Messages.Add((string)text.GetValue(f));
                        f.Close();
                    }
                }
            };
            var output = new StringWriter();
            TextWriter oldOut = Console.Out;
            Console.SetOut(output);
            // The plug-in's start-up command comes first, and a trailing QUIT ends Main's read
            // loop even when the test input does not.
            Console.SetIn(new StringReader("dradalix\n" + input + "\nQUIT\n"));
            timer.Start();
            try
            {
                // A null drawing is dropped, so Main gets only the plug-in assembly and opens a
                // new drawing.
                CadHost.Program.Main(new[] { drawing, typeof(main).Assembly.Location }.Where(a => a != null).ToArray());
            }
            finally
            {
                timer.Stop();
                // Restores standard output even if Main throws, so later tests still print to the
                // real console.
                Console.SetOut(oldOut);
            }
            run.Output = output.ToString();
            // Fails the test if any answer was left unused, meaning fewer export dialogs appeared
            // than expected.
            Assert.Empty(dialogs);
            return run;
        }

        /// <summary>The drawing's records of one kind, as SAVEAS writes them.</summary>
        public static string[] Records(string file, string kind) =>
            File.ReadAllLines(file).Where(l => l.StartsWith(kind + " ")).ToArray();

        static int StartHelpServer()
        {
            // Binding to port 0 makes the OS pick a free port. The port is read, the socket is
            // released, and the HTTP listener then takes that port.
            var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int p = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + p + "/");
            http.Start();
            // A background thread, so it never keeps the test process alive. It answers one
            // request at a time, with 200 and Help for /help.txt and an empty 404 for any other
            // path.
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext c = http.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(c.Request.Url.AbsolutePath == "/help.txt" ? Help : "");
                    c.Response.StatusCode = c.Request.Url.AbsolutePath == "/help.txt" ? 200 : 404;
                    c.Response.OutputStream.Write(body, 0, body.Length);
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return p;
        }
    }
}
