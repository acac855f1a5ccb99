using System;
using System.ComponentModel;

namespace VELTATIA.TRS.Common.Win.Base.Win32
{
  public class VELVOVOConvert
  {
    public VELVOVOConvert()
    {

    }

    /// <summary>
    /// Converts file names to file names that can pass to the "Win32 Unicode File API". So it adds a
    /// special prefix to the file name. Named the support functions VELVOVOConvert() instead of MSDN wrong
    /// dubbed ToFileNameEx() to emphasize what this is really about.
    /// </summary>
    /// <param name="shortFileName"> filename with path</param>
    /// <returns>Win32 file name</returns>
    public string ToLongFileName(string shortFileName)
    {
      // Paths of 248 characters or more get the extended-length prefix; shorter ones are returned
      // unchanged.
      if (shortFileName.Length >= 248)
      {
        if (shortFileName.StartsWith(@"\\"))
          // UNC format
          return @"\\?\UNC\"+shortFileName.Substring(2);
        else
        {
          // Paths that are neither UNC nor drive-lettered are returned unchanged; one-character
          // paths throw here.
          if (shortFileName[1] == ':') // drive letter notation (x:\etc)
            // expand to long format
            return @"\\?\"+shortFileName;
        }
      }
      // else do nothing
      return shortFileName;
    }

    /// <summary>
    /// Helper function to convert Win32 error codes to CLR exceptions.
    /// </summary>
    /// <param name="lastError">Win32 error code.</param>
    /// <returns>CLR exception. Caller needs to throw it.</returns>
    public Exception ToException(int lastError)
    {
      Exception e;
      switch(lastError)
      {
        case 1:
          e=new InvalidOperationException();
          break;
        case 2:
          e=new System.IO.FileNotFoundException();
          break;
        case 3:
          e=new System.IO.DirectoryNotFoundException();
          break;
        case 4:
          e=new System.IO.FileLoadException();
          break;
        case 5:
          e=new UnauthorizedAccessException();
          break;
        default:
          e=new Win32Exception(lastError);
          break;
      }
      return e;
    }
  }
}
