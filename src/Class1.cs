/*
 * Process-wide static state (layer names, a drawing folder path, a DBObjectCollection and lists of
 * shorts, strings and ObjectIds, each with a second counterpart) sits alongside helpers for
 * registry string values and a small mutable 2D point type. The user-registry helpers prefix the
 * given folder name with SOFTWARE\ under HKEY_CURRENT_USER. The local-machine reader takes the
 * folder name as the full path. Because every pubvar member is static, all callers share and
 * change the same instances for the life of the process.
 */
using System;
using System.Collections.Generic;

using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace dradalix
{
    /// <summary>
    /// Nothing here resets the lists or the collection, so their contents persist across calls
    /// until a caller clears them.
    /// </summary>
    class pubvar
    {
        public static string layName = "ASLAYER";  //テキスト配置図
        public static string layName2 = "ASLAYER2"; //引出線　
        public static string layBlock = "BLOCKSCAN"; //サインブロック
        public static string layBlockM = "BLOCKMAKE"; //サインブロック

        /// <summary>
        /// The trailing backslash lets a file name be appended directly to build a full path.
        /// </summary>
        public static string folder = @"C:\CAD\CADAlnono_DLL\dwg\";   //正規化図面　⑤番地  図枠セレクト用

        public static DBObjectCollection gobjs = new DBObjectCollection(); //gobjsをpublic、staticで定義（他の「Class1」定義ファイルからも認識出来るように）

        public static List<short> listceo = new List<short>();
        public static List<short> listceo2 = new List<short>();

        public static List<string> listleo = new List<string>();
        public static List<string> listleo2 = new List<string>();

        public static List<string> listlse = new List<string>();
        public static List<string> listlse2 = new List<string>();

        public static List<ObjectId> listlse_object = new List<ObjectId>();
        public static List<ObjectId> listlse_object2 = new List<ObjectId>();

    }

    internal class RegisterTool
    {
        /// <summary>
        /// レジストリを読み込む（ユーザー）
        /// </summary>
        /// <param name="foldername">キー、バリューの管理名</param>
        /// <param name="keyName">読み込むキー名</param>
        /// <returns></returns>
        /// 
        public string RegReadUsera(string foldername, string keyName)
        {
            //読み込むレジストリ
            string regKey = @"SOFTWARE\" + foldername;
            //指定がなかったら
            Microsoft.Win32.RegistryKey regkeyOpt = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regKey);
            // A missing subkey gives null, and so does a missing value, through the
            // null-conditional ToString. A non-string value such as a DWORD comes back as its text
            // form rather than throwing.
            if (regkeyOpt == null)
                return null;

            //すでにある値
            return regkeyOpt.GetValue(keyName)?.ToString();
        }

        /// <summary>
        /// Unlike RegReadUsera, a missing key or value gives an empty string here. The direct cast
        /// at the GetValue call throws InvalidCastException if the stored value is not a string.
        /// </summary>
        public string RegReadUser(string foldername, string keyName)
        {
            string retString = "";
            string regValue;
            string regKey = @"SOFTWARE\" + foldername;

            Microsoft.Win32.RegistryKey regkeyOpt =
                Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regKey);
            if (regkeyOpt == null)
                return retString;

            if (regkeyOpt != null)
            {
                regValue = (string)regkeyOpt.GetValue(keyName);
                if (regValue != null)
                    retString = regValue;
                else
                    retString = "";
            }

            return retString;
        }

        public bool RegDeleteUser(string foldername, string keyName)
        {
            bool retb = false;

            // OpenSubKey is called with writable true because DeleteValue needs write access on
            // the opened key.
            string regKey = @"SOFTWARE\" + foldername;
            try
            {
                // Only the value keyName is deleted. A missing key or value throws, and any
                // exception makes this return false.
                using (Microsoft.Win32.RegistryKey regkeyOpt = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regKey, true))
                    regkeyOpt.DeleteValue(keyName);
                retb = true;
            }
#pragma warning disable CS0168 // 変数 'ea' は宣言されましたが、使用されていません。
            catch (Exception ea)
#pragma warning restore CS0168 // 変数 'ea' は宣言されましたが、使用されていません。
            {
                retb = false;
            }

            return retb;
        }


        //「HKEY_LOCAL_MACHINE」レジストリハイバー（参照用）

        public string RegReadLocal(string foldername, string keyName)
        {
            // The subkey is opened through the 64-bit registry view, so a 32-bit process reads the
            // native key rather than the WOW6432Node copy. A missing subkey leaves this empty
            // string. A present subkey with a missing value yields null from the cast.
            string strMyKey = "";

            //	参照原因してレジストリの値を格納するには、コード	
            using (Microsoft.Win32.RegistryKey objKey = Microsoft.Win32.RegistryKey.OpenBaseKey(
            Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
            using (Microsoft.Win32.RegistryKey objSubKey = objKey.OpenSubKey(foldername))
            {
                if (objSubKey != null)
                {
                    // A non-string value makes this cast throw.
                    strMyKey = (string)objSubKey.GetValue(keyName);
                }
            }

            return strMyKey;

        }



        /// <summary>
        /// CreateSubKey opens the key if it already exists or creates the whole path if not. The
        /// value is always stored as a string, so a later RegReadUser cast succeeds.
        /// </summary>
        public void WriteUserReg(string foldername, string keyName, string keyvalue)
        {
            //作成するレジストリ
            string regKey = @"SOFTWARE\" + foldername;
            //HKEY_CURRENT_USERに作成する
            Microsoft.Win32.RegistryKey regkey =
                Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regKey);
            //何らかの理由で失敗した時
            if (regkey == null)
                return;

            //値の設定
            regkey.SetValue(keyName, keyvalue);
        }

    }

    /// <summary>
    /// Pointクラス
    /// </summary>
    public class Point
    {
        public double X;
        public double Y;

        /// <summary>
        /// The parameters share the field names, so this. is needed to assign the fields rather
        /// than the parameters themselves.
        /// </summary>
        public Point(double X, double Y)
        {
            this.X = X;
            this.Y = Y;
        }
    }

}
