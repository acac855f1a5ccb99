/*
 * Converts paths for long-path Win32 calls and turns Win32 error codes into .NET exceptions.
 * ToLongFileName first normalizes slashes with NormalizeLongPath and then adds the extended-length
 * prefix only when the path is too long for the ordinary API. ToException builds the exception but
 * does not throw it; the callers in Directory and File throw it after reading
 * Marshal.GetLastWin32Error.
 */
using System;
using System.IO;
using System.ComponentModel;

namespace VELTATIA.DRALEVO.Common.Win.IO
{
    public class Convert
    {
        public Convert() 
        {
        }

        public static string ToLongFileName(string shortFileName)
        {
			//Normalize the Long Path at the Begining
			shortFileName = NormalizeLongPath(shortFileName);
			
			// Only paths of 248 characters or more are prefixed, which matches the 248-character
			// cutoff in Directory; shorter paths come back unchanged apart from slash
			// normalization.
			if (shortFileName.Length > 247)
			{
				// A UNC path drops its two leading backslashes, so "\\srv\share\..." becomes
				// "\\?\UNC\srv\share\..."; a drive path such as "C:\..." gets "\\?\" in front, and
				// a long relative path is returned without a prefix.
				if (shortFileName.StartsWith("\\\\"))
					return @"\\?\UNC\" + shortFileName.Substring(2);
				else if (shortFileName[1] == ':')
					return @"\\?\" + shortFileName;
			}
			return shortFileName;
        }

		/// <summary>
		/// Replaces forward slashes with backslashes.
		/// </summary>
		public static string NormalizeLongPath(string path)
		{
			// A null path throws NullReferenceException here.
			if (path.Contains("/"))
			{
				path = path.Replace('/', '\\');
			}
			return path;
		}

        public static Exception ToException(int lastError)
        {
            Exception exception;
            // Codes 1 to 5 become specific .NET exception types; any other code is wrapped in
            // Win32Exception, which carries the system message for that code.
            switch (lastError)
            {
                case 1: exception = new InvalidOperationException(); break;
                case 2: exception = new FileNotFoundException();break;
                case 3: exception = new DirectoryNotFoundException();break;
                case 4: exception = new FileLoadException();break;
                case 5: exception = new UnauthorizedAccessException();break;
                default: exception = new Win32Exception(lastError);break;
            }
            return exception;
        }
    }
}
