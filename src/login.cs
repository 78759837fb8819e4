/*
 * Decides whether the plug-in runs authorised, storing the outcome in dbconn.Authok, and prepares
 * the host at startup. procLoginCheck is the entry point: unless the per-user registry value open
 * is "no", it loads paths from the registry, loads the menu and runs dtCheck. It forces Authok on
 * when installdt equals today, then has Draw read plot devices and create layers, and constructs
 * Help to fetch the help index. dtCheck validates lic.txt and then takes its final result from
 * dtloginCheck, which compares today with the date in licdt.txt.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.Colors;

namespace dradalix
{
    class Login
    {
        private RegisterTool rt = new RegisterTool();
        private Draw draw = new Draw();
        private Lisp lisp = new Lisp();


        /// <summary>
        /// Returns true when the registry value login is "true", or else when cdt2 equals today's
        /// date as yyyy-MM-dd. It also loads dbconn.ExePath from the registry.
        /// </summary>
        public bool dtCheck_secu()
        {
            string strDateFormat = "yyyy-MM-dd";
            string day_now = System.DateTime.Now.ToString("yyyy-MM-dd");
            CultureInfo provider = CultureInfo.InvariantCulture;

            DateTime dt = DateTime.ParseExact(day_now, strDateFormat, provider);

            string daynow = dt.ToString("yyyy-MM-dd");

            dbconn.ExePath = rt.RegReadUser("dradalix", "path");

            string dt2 = rt.RegReadUser("dradalix", "cdt2").Trim();

            if (rt.RegReadUser("dradalix", "login").Equals("true"))
            {
                dbconn.Authok = true;

                return dbconn.Authok;
            }
            else
            {
                dbconn.Authok = false;

                if (!dt2.Equals(day_now))
                {
                    dbconn.Authok = false;

                }
                else
                {
                    dbconn.Authok = true;
                }

                return dbconn.Authok;
            }


        }

        /// <summary>
        /// Sets and returns Authok = true without reading any state.
        /// </summary>
        public bool dtCheck2()
        {

            dbconn.Authok = true;

            return dbconn.Authok;
        }

        /// <summary>
        /// Returns false without touching Authok when lic.txt is absent, so dbconn.ExePath must
        /// already be loaded; procLoginCheck loads it before calling this.
        /// </summary>
        public bool dtCheck()
        {

            if (rt.RegReadUser("dradalix", "open").Equals("no"))
            {
                rt.WriteUserReg("dradalix", "open", "");
            }

            bool bRes = false;

            string GetMac = Mac.GetOsID();
            string pname = SystemInformation.ComputerName;

            string lic_path = dbconn.ExePath + "lic.txt";

            if (File.Exists(lic_path))
            {
                try
                {
                    string licdata_dec = Util.de(Util.read_txt(lic_path));
                    // The decoded licence text is split on '^': machine id, computer name, then an
                    // expiry date in yyyy-MM-dd form.
                    string[] lines = licdata_dec.Split(new[] { "^" }, StringSplitOptions.None);

                    // A licence with fewer than two fields throws here; the catch below then
                    // clears Authok and shows the error.
                    if (lines[0].Equals(GetMac) && lines[1].Equals(pname))
                    {
                        string daynow = System.DateTime.Now.ToString("yyyy-MM-dd");

                        // A remaining count of 0 or less clears Authok.
                        int day = Util.getday_remain(lines[2], daynow);

                        if (day <= 0)
                        {
                            dbconn.Authok = false;
                            bRes = false;
                        }
                        else
                        {
                            dbconn.Authok = true;
                            bRes = true;
                        }
                    }
                    else
                    {
                        dbconn.Authok = false;
                        bRes = false;
                    }

                    // Both the return value and the final Authok come from dtloginCheck, replacing
                    // the result of the licence comparison above.
                    bRes = dtloginCheck();

                }
                catch (Exception e)
                {
                    dbconn.Authok = false;
                    bRes = false;
                    MessageBox.Show(e.Message.ToString());
                }
            }

            return bRes;
        }

        /// <summary>
        /// Authorises when Util.getday_remain from today to the decoded date in licdt.txt is 7 or
        /// less. Above 7 it clears Authok and shows a message including that date and the count. A
        /// missing file returns false and leaves Authok unchanged.
        /// </summary>
        public bool dtloginCheck()
        {

            if (rt.RegReadUser("dradalix", "open").Equals("no"))
            {
                rt.WriteUserReg("dradalix", "open", "");
            }

            bool bRes = false;

            string txtPath = dbconn.ExePath + "licdt.txt";

            string dtave = Util.de(Util.read_txt(txtPath));

            int day = 0;
            if (File.Exists(txtPath))
            {
                try
                {
                    string[] lines = dtave.Split(new[] { "^" }, StringSplitOptions.None);

                    day = Util.getday_remain(System.DateTime.Now.ToString("yyyy-MM-dd"), dtave);

                    if (day > 7)
                    {
                        dbconn.Authok = false;
                        bRes = false;

                        MessageBox.Show("관리자프로그램에서 업데이트및 로그인을 해주세요!\n" + dtave + "  " + day.ToString());
                    }
                    else
                    {
                        dbconn.Authok = true;
                        bRes = true;
                    }


                }
                catch (Exception e)
                {
                    dbconn.Authok = false;
                    bRes = false;
                    MessageBox.Show(e.Message.ToString());
                }
            }

            return bRes;
        }

        //로그인상태를 확인후 알맞은 메뉴를 맹글어줍니다.
        public void procLoginCheck()
        {
            // The empty catch means a failure part-way leaves the later steps undone: devices,
            // layers and help.
            try
            {
                if (rt.RegReadUser("dradalix", "open").Equals("no"))
                {
                    return;
                }
                //프로그램경로
                dbconn.ExePath = rt.RegReadUser("dradalix", "path");

                dbconn.UpdateExePath = rt.RegReadUser("dradalix", "updatepath");

                string daynow = System.DateTime.Now.ToString("yyyy-MM-dd");

                BuildMenuCUI_ap menu = new BuildMenuCUI_ap();

                menu.LoadMyCuiZW(dbconn.ExePath);

                //로그인썼는지 있는지 확인해서 표시.
                dtCheck();

                //인스톨후처음실행하면 체크안해요.
                if (rt.RegReadUser("dradalix", "installdt").Equals(daynow))
                {
                    // On the install day the licence result is overridden and the menu is loaded a
                    // second time.
                    dbconn.Authok = true;
                    menu.LoadMyCuiZW(dbconn.ExePath);
                }

                // Runs after authorisation whatever its outcome, so plot devices and layers are
                // prepared even when Authok is false.
                draw.GetPlotDeviceNames();

                draw.FirstCreateLayers();

                // The constructor downloads the help index into Help.helpdata for later page
                // lookups.
                Help help = new Help();
            }
            catch (Exception)
            {
            }
        }
    }
}
