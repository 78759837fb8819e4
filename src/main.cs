/*
 * Registers the plug-in's ZWCAD commands and its load hook. The plotting commands first call
 * login.dtCheck and show a Korean notice instead when it fails. Other commands open a page, a help
 * file, a sample drawing or a menu, using paths under dbconn.ExePath. The ex and login instances
 * are created with each main object and shared by its command methods.
 */
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.Runtime;

namespace dradalix
{
    public class main : IExtensionApplication
    {
        /// <summary>
        /// Runs when the assembly loads, as IExtensionApplication requires, and writes a greeting
        /// to the active document's command line. It expects a document to be open.
        /// </summary>
        public void Initialize()
        {
            ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n Hello ZWCad alnono1!");
        }

        public void Terminate()
        {
        }

        [CommandMethod("dradalix")]
        public void aseldraw_menu()
        {
            ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n Hello ZWCad alnono2!");
            // FILEDIA set to 1 makes file commands show dialog boxes rather than command-line
            // prompts. It is set before the login check runs.
            ZwSoft.ZwCAD.ApplicationServices.Application.SetSystemVariable("FILEDIA", 1);

            login.procLoginCheck();
        }

        [CommandMethod("belbelor")]
        public void m_ap_belbelort()
        {
            // Passes a web address to explorer.exe, which opens it in the default browser.
            System.Diagnostics.Process.Start("explorer.exe", "https://www.cadvendor.example");
        }

        [CommandMethod("ap_pdf")]
        public void m_ap_pdf()
        {
            if (login.dtCheck())
            {
                // The PDF, DWG and PRINT commands all call ex.apd and differ only in the mode
                // string. DWGU calls ex.apdu instead.
                ex.apd("PDF");
            }
            else
            {
                Util.InfoMsg("알림", "관리자오트플롯에서 로그인을 하셔야 사용할수 있습니다.");
            }
        }


        [CommandMethod("aselupdate_r")]
        public void m_aselupdate()
        {
        }

        [CommandMethod("setconfig")]
        public void m_setconfig()
        {
            ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n Hello ZWCad m_setconfig!");
        }

        [CommandMethod("ap_dwg")]
        public void m_ap_dwg()
        {
            if (login.dtCheck())
            {
                ex.apd("DWG");
            }
            else
            {
                Util.InfoMsg("알림", "관리자오트플롯에서 로그인을 하셔야 사용할수 있습니다.");
            }
        }

        [CommandMethod("ap_dwgu")]
        public void m_ap_dwgu()
        {
            if (login.dtCheck())
            {
                ex.apdu("DWGU");
            }
            else
            {
                Util.InfoMsg("알림", "관리자오트플롯에서 로그인을 하셔야 사용할수 있습니다.");
            }
        }
        [CommandMethod("ap_print")]
        public void m_ap_print()
        {
            if (login.dtCheck())
            {
                ex.apd("PRINT");
            }
            else
            {
                Util.InfoMsg("알림", "관리자오트플롯에서 로그인을 하셔야 사용할수 있습니다.");
            }
        }

        [CommandMethod("ap_help")]
        public void m_ap_help()
        {
            // Opens the help PDF from the plug-in folder only if it exists; otherwise the command
            // does nothing.
            string mydoc1 = dbconn.ExePath + "sasacaphelp.pdf";
            if (System.IO.File.Exists(mydoc1))
            {
                System.Diagnostics.Process.Start("explorer.exe", mydoc1);
            }
            
        }
        [CommandMethod("ap_fontreplace")]
        public void m_fontreplace()
        {
            // Runs without the login check that guards the plotting commands.
            ex.fontreplace("FONT");
        }

        [CommandMethod("ap_menu")]
        public void m_ap_menu()
        {
            // Writes an empty string to loadcuix.txt in the plug-in folder before the menu is
            // loaded from that folder.
            UtilWF.Add_Text2(dbconn.ExePath + "loadcuix.txt", "");
            BuildMenuCUI_ap a = new BuildMenuCUI_ap();
            a.LoadMyCuiZW(dbconn.ExePath);
        }

        [CommandMethod("ap_unmenu")]
        public void m_ap_unmenu()
        {
            BuildMenuCUI_ap a = new BuildMenuCUI_ap();
            // Unloads the menu from the same folder ap_menu loads it from.
            a.UnLoadMyCuiZW(dbconn.ExePath);
        }

        [CommandMethod("ap_sample")]
        public void m_ap_sample()
        {
            string filePath = dbconn.ExePath + "A3샘플폼.dwg";
            if (System.IO.File.Exists(filePath))
            {
                // Opens the sample drawing for editing, since the second argument is read-only
                // false. If the file is missing, a Korean notice is shown instead.
                ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.Open(filePath, false);
            }
            else
            {
                Util.InfoMsg("","파일이 존재하지 않습니다.");
            }
        }



        /// <summary>
        /// Instance fields that the command methods above call.
        /// </summary>
        export ex = new export();
        Login login = new Login();
    }
}
