// File: Netapi32.cs
namespace VELTATIA.TRS.Common.Win.IO
{
    using System;
    using System.Runtime.InteropServices;


   /// <summary>
   /// Exposes two Netapi32.dll functions through P/Invoke with Unicode strings; each returns its
   /// status code as an int instead of throwing.
   /// </summary>
   public class Netapi32
    {
        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public extern static int NetShareEnum(
             string servername,
             int level,
             ref IntPtr bufptr,
             uint prefmaxlen,
             ref int entriesread,
             ref int totalentries,
             ref int resume_handle
            );

        /// <summary>
        /// Frees the buffer that NetShareEnum stores in bufptr; call it once after each successful
        /// enumeration.
        /// </summary>
        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public extern static int NetApiBufferFree(IntPtr Buffer

            );

    }



}
