/*
 * Loads a key=value help index and opens a help PDF at a page looked up in it. Constructing Help
 * calls fileread_server. That method reads the base URL, index file name and PDF name from the
 * HELP section of Configinput.ini, then downloads the index into the static helpdata.
 * fileread_server_tag later searches that shared text for a tag and starts a browser at base URL +
 * PDF + "#page=" + the value found. fileread reads the same format from a fixed local path
 * instead, writing into the same helpdata.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace dradalix
{
    public class Help
    {
        /// <summary>
        /// Static so fileread_server_tag can search what the constructor downloaded without holding
        /// a Help instance; each download or local read replaces it.
        /// </summary>
        public static string helpdata = "";

        /// <summary>
        /// Defaults only; fileread_server overwrites these three from Configinput.ini before every
        /// download.
        /// </summary>
        public static string GV_UPGRADE_URL = "https://help.example/sasacap/";
        public static string FileHelp = "help.txt";

        public static string FilePDF = "sasacaphelp.pdf";

        List<string> helpdatas = new List<string>();

        public Help()
        {
            string str = "";

            fileread_server(str);
        }

        /// <summary>
        /// Returns the text after the first '=' of the last line containing str, or "" if no line
        /// matches. If the local file is missing, it searches whatever helpdata already holds.
        /// </summary>
        public string fileread(string str)
        {
            string filedata = "";

            string path = "C:" + "\\" + "sasacap" + "\\" + "BinA" + "\\" + "help.txt";

            if (File.Exists(path))
            {
                helpdata = Util.read_txt(path);
            }
            ;

            string[] lines =  
        helpdata.Split('\n');
            foreach (string line in lines)
            {
                if (line.Contains(str))
                {
                    filedata = line.Split('=')[1].Trim();
                }
            }

            return filedata;
        }


        /// <summary>
        /// Returns the downloaded text, or "" when that text has no '=' at all; helpdata keeps the
        /// download either way. On a network or read failure a message box shows the error and the
        /// previous helpdata is returned.
        /// </summary>
        public static string fileread_server(string str)
        {
            string filedata = "";

            GV_UPGRADE_URL = Util.read_ini("HELP", "URL",
          "https://help.example/sasacap/", 132, dbconn.ExePath + "Configinput.ini");

            FileHelp = Util.read_ini("HELP", "TXT",
          "help.txt", 132, dbconn.ExePath + "Configinput.ini");

            FilePDF = Util.read_ini("HELP", "PDF",
            "sasacaphelp.pdf", 132, dbconn.ExePath + "Configinput.ini");
            try
            {
                // Process-wide ServicePointManager settings, applied before WebClient opens the
                // HTTPS address.
                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                using (WebClient wc = new WebClient())
                {
                    using (var reader = new StreamReader(wc.OpenRead(GV_UPGRADE_URL + FileHelp)))
                    {
                        helpdata = reader.ReadToEnd();

                        if (helpdata.Contains("="))
                        {
                        }
                        else
                        {
                            return filedata;
                        }
                        ;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
            }

            return helpdata;
        }

   
        public static string fileread_server_tag(string str)
        {
            // Page 1 is used when no line contains str.
            string filedata = "1";

            // A matching line with no '=' throws on index [1]; the empty catch keeps the default
            // "1", so the PDF still opens.
            try
            {
                string[] lines =
          helpdata.Split('\n');
                foreach (string line in lines)
                {
                    if (line.Contains(str))
                    {
                        filedata = line.Split('=')[1].Trim();
                        // Unlike fileread, the first matching line wins.
                        break;
                    }
                }
            }
            catch (Exception)
            {

            }

            System.Diagnostics.Process.Start("chrome.exe", GV_UPGRADE_URL + FilePDF + "#page=" + filedata);

            return filedata;
        }
        
    }
}
