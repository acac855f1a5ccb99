/*
 * Hashes a stream, or a file opened read-only, with MD5 and returns the digest as lowercase hex.
 * The path overload opens and disposes the file and passes it to the stream overload; hashing
 * errors are logged and become an empty string.
 */
#region Using

using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
#endregion Using


namespace VELTATIA.TRS.WCF.DMS.Implementation.MD5
{
    public class DmsMD5 : IDmsMD5
    {
        #region Properties

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Properties

        public string GetMD5(Stream inputStream)
        {
            try
            {
                byte[] tmpHash = new MD5CryptoServiceProvider().ComputeHash(inputStream);
                return InternalGetMD5(tmpHash);
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("GetMD5 ate exception: ", e);
                }
                // A successful digest is always 32 characters, so an empty result marks failure.
                return string.Empty;
            }
        }

        public string GetMD5(string path)
        {
            string strMD5 = string.Empty;
            // Open errors, such as a missing file, are outside the try and reach the caller.
            using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                strMD5 = GetMD5(fs);
            }
            return strMD5;
        }

        private string InternalGetMD5(byte[] tmpHash)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(tmpHash.Length);
            for (int i = 0; i < tmpHash.Length; i++)
            {
                // x2 pads each byte to two lowercase digits, e.g. 10 becomes 0a.
                sb.Append(tmpHash[i].ToString(@"x2", CultureInfo.InvariantCulture.NumberFormat));
            }
            return sb.ToString();
        }
    }
}
