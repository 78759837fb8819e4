/*
 * Loads and unloads the partial menu file dradalix.cuix in ZwCAD, using the text file loadcuix.txt
 * under dbconn.ExePath as a flag for whether loading should be skipped. The bml command and
 * LoadMyCuiZW load only when that flag does not read exactly "yes". LoadMyCuiZW then passes "yes"
 * to the flag file, and UnLoadMyCuiZW passes an empty string. procLoginCheck_cuixcheck reads the
 * main ZWCAD.CUIX from the roaming support folder and uses CheckDoc's line search to report
 * whether it mentions dradalix.cuix.
 */
using System;
using System.Linq;
using System.Text;

using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.ApplicationServices;

using System.IO;

namespace dradalix
{
    /// <summary>
    /// ZwCAD calls Initialize when the assembly loads and Terminate at shutdown; both are empty
    /// here.
    /// </summary>
    public class BuildMenuCUI_ap : IExtensionApplication
    {


        public void Initialize()
        {

        }
        public void Terminate()
        {

        }

        #region < BUILD MENU FUNCTIONS >

        /// <summary>
        /// The catch handles only ZwCAD runtime exceptions, so other exception types escape the
        /// command.
        /// </summary>
        [CommandMethod("bml")]
        public void BuildMenuCUI_load()
        {
            try
            {
                string MenuFile = dbconn.ExePath + "dradalix.cuix";
                Document doc = Application.DocumentManager.MdiActiveDocument;
                if (doc == null)
                {
                    return;
                }
                // Equals is an exact, case-sensitive match, so content such as "Yes" or an empty
                // file still leads to loading.
                if (!UtilWF.Get_ReadText(dbconn.ExePath + "loadcuix.txt").Equals("yes"))
                {
                    // The path is lowercased first, e.g. "C:\dradalix\BinA\dradalix.cuix" becomes
                    // "c:\dradalix\bina\dradalix.cuix".
                    Application.LoadPartialMenu(MenuFile.ToLower());

                }
            }

            catch (ZwSoft.ZwCAD.Runtime.Exception ex)
            {
                Util.InfoMsg("procLoginCheck=>", ex.Message.ToString());
            }

        }

        /// <summary>
        /// The file name is appended directly, so Exepath_ must end with a backslash.
        /// </summary>
        public void UnBuildMenuCUI(string Exepath_ )
        {
            string MenuFile = Exepath_ + "dradalix.cuix";
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                return;
            }
            Application.UnloadPartialMenu(MenuFile.ToLower());
        }

        public bool procLoginCheck_cuixcheck( )
        {
            RegisterTool regchk = new RegisterTool();
            bool bret = false;

            // The registry value is joined straight to "Support\\ZWCAD.CUIX", so it must end with
            // a path separator. When the file is absent the method returns false.
            string C_HOME = regchk.RegReadUser("dradalix", "RoamableRootFolder") + "Support\\ZWCAD.CUIX";

            if (File.Exists(C_HOME))
            {
                // The file is read as lines in the system's default ANSI code page.
                string[] Str = File.ReadAllLines(C_HOME, Encoding.Default);
                bret = CheckDoc(Str, "dradalix.cuix");
            }

            return bret;
        }
        /// <summary>
        /// Returns true at the first line that contains keyName as a case-sensitive substring. An
        /// empty array gives false.
        /// </summary>
        public bool CheckDoc(string[] lines, string keyName)
        {
            bool bret = false;
            foreach (var item in lines)
            {
                if (item.Contains(keyName))
                {
                    bret = true;
                    break;
                }
            }
            return bret;
        }
        public void LoadMyCuiZW(string Exepath_) {
            string MenuFile = Exepath_ + "dradalix.cuix";

            try
            {


                Document doc = Application.DocumentManager.MdiActiveDocument;

                // The flag is read from dbconn.ExePath, not from the Exepath_ argument.
                if (!UtilWF.Get_ReadText(dbconn.ExePath + "loadcuix.txt").Equals("yes"))
                {
                    // FILEDIA is saved and then set to 0 so that cuiload prompts for its file on
                    // the command line instead of opening a dialog. The setvar expression queued
                    // after the command restores the saved value.
                    var fdia = Application.GetSystemVariable("FILEDIA");
                    Application.SetSystemVariable("FILEDIA", 0);
                    // With fdia = 1 the queued text is: _.cuiload "C:\dradalix\BinA\dradalix.cuix"
                    // (setvar "FILEDIA" 1). The trailing space acts as Enter.
                    doc.SendStringToExecute("_.cuiload \"" + MenuFile + "\" (setvar \"FILEDIA\" " + fdia + ") ", false, false, false);
                    // The flag is written as soon as the string is queued, before ZwCAD runs the
                    // command.
                    UtilWF.Add_Text2(dbconn.ExePath + "loadcuix.txt", "yes");
                }
            }
            catch (System.Exception ex)
            {
                Util.InfoMsg("알림", "CUI 에러" + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Unloading ignores the flag, and clearing the flag afterwards lets the next load go
        /// ahead.
        /// </summary>
        public void UnLoadMyCuiZW(string Exepath_) {
            string MenuFile = Exepath_ + "dradalix.cuix";

            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;

                var fdia = Application.GetSystemVariable("FILEDIA");
                Application.SetSystemVariable("FILEDIA", 0);
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute("_.cuiunload \"" + MenuFile + "\" (setvar \"FILEDIA\" " + fdia + ") ", false, false, false);
                UtilWF.Add_Text2(dbconn.ExePath + "loadcuix.txt", "");
            }
            catch (System.Exception ex)
            {
                Util.InfoMsg("알림", "CUI 에러" + ex.Message.ToString());
            }
        }


        #endregion // < BUILD MENU FUNCTIONS >


    }
}
