/*
 * Encrypts and decrypts strings with DES through the COM-visible dual interface IEncryption. ende
 * takes "en" for encryption and treats any other value as decryption. It uses the ASCII bytes of
 * key as both the key and the IV. Encryption returns Base64 of the UTF-8 input, and decryption
 * reverses this. A failure inside the transform yields "".
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace dradalix
{
    public enum DesType
    {
        Encrypt,
        Decrypt
    }

    /// <summary>
    /// The fixed Guid gives the class a stable CLSID for COM registration.
    /// </summary>
    [Guid("A6BCD401-E8C3-4AC6-8E98-D57999290E60")]
    public class DESDll : IEncryption
    {
        public string Helloworld( string aName )
        {
            return aName + " 홍길동!"; 
        }

        /// <summary>
        /// Overwritten on every ende call.
        /// </summary>
        private byte[] Key { get; set; }

        public DESDll()
        {
        }

        #region IInterop 멤버

        public string ende(string type_, string key, string input)
        {
            Key = Encoding.ASCII.GetBytes(key);
            DesType dType;

            // This is an ordinal comparison, so "EN" or "encrypt" decrypts.
            if (type_.Equals("en"))
                dType = DesType.Encrypt;
            else
                dType = DesType.Decrypt;

            DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
            //Set Key and IV
            DES.Key = Key;
            // DES needs an 8-byte key. Other lengths throw on assignment here, outside the try, so
            // the exception reaches the caller instead of producing "".
            DES.IV = Key;

            MemoryStream _memStream = new MemoryStream();
            try
            {
                //En(De)cryption change
                var data = new
                {
                    transform = dType.Equals(DesType.Encrypt) ? DES.CreateEncryptor() : DES.CreateDecryptor(),
                    data = dType.Equals(DesType.Encrypt) ? Encoding.UTF8.GetBytes(input.ToCharArray()) : Convert.FromBase64String(input)
                };

                // FlushFinalBlock adds the padding. For example, 5 input bytes become one 8-byte
                // block, which is 12 Base64 characters.
                CryptoStream _crptStream = new CryptoStream(_memStream, data.transform, CryptoStreamMode.Write);
                _crptStream.Write(data.data, 0, data.data.Length);
                _crptStream.FlushFinalBlock();
            }
            catch (Exception)
            {
                // Invalid Base64, a wrong key or bad padding during decryption all come back as an
                // empty string.
                return "";
            }

            if (dType.Equals(DesType.Encrypt))
                return Convert.ToBase64String(_memStream.ToArray());
            else
                return Encoding.UTF8.GetString(_memStream.ToArray());
        }

        #endregion

        #region Interop  export Function

        /// <summary>
        /// Returns its argument unchanged.
        /// </summary>
        public static string EchoString(string eString)
        {
            return eString;
        }
        #endregion
        /// <summary>
        /// The key argument is ignored, and Key stays null until ende runs.
        /// </summary>
        public DESDll( string key )
        {

        }

      
    }

    #region Cryption Interface

    /// <summary>
    /// A dual interface lets COM clients call ende through the vtable or through IDispatch with
    /// DispId 1.
    /// </summary>
    [ComVisible(true),
  InterfaceType(ComInterfaceType.InterfaceIsDual),
  Guid("256F2E20-0243-4752-ADEC-72B98E031B59")]
    public interface IEncryption
    {
        [DispId(1)]
        string ende(string type_, string key, string input);
    }
    #endregion
}
