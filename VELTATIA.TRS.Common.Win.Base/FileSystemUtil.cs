using System;
using System.Net;
using System.Text;
using System.Runtime.InteropServices;

using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Win.Base.Win32;

using log4net;
using log4net.Core;

namespace VELTATIA.TRS.Common.Win.Base
{
	public class FileSystemUtil
	{
		#region log4net
		private static readonly ILog Log = LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );
		#endregion
    
		public FileSystemUtil()
		{
		}

    /// <summary>
    /// Converts a path to its UNC format.
    /// </summary>
    /// <param name="resourcePath">The path to convert.</param>
    /// <returns>A UNC path, or <b>null</b> if the conversion fails.</returns>
		public string ConvertToNetworkPath(string resourcePath)
		{
			// If the path already is UNC, return it as is; off Windows a local path has no share and stays as it is.
			if (resourcePath.StartsWith("\\\\") || !OperatingSystem.IsWindows())
				return resourcePath;

			// Get the machine's share list first.
      Int32 entriesRead = 0;
      Int32 totalEntries = 0;
      Int32 resumeHandle = 0;
      IntPtr pBuffer = IntPtr.Zero;
      String networkPath = null;

      // The result is not checked; on failure entriesRead stays 0 and the loop is skipped.
      Netapi32.NetShareEnum(
                            Dns.GetHostName(), 
                            2, 
                            ref pBuffer, 
                            0xffffffff,
                            ref entriesRead,
                            ref totalEntries,
                            ref resumeHandle);
      try
      {
        Type importantcontrol = typeof (SHARE_INFO_2);
			  Int32 itemSize = Marshal.SizeOf(importantcontrol);
        Int64 current = 0;
        Int64 pItemAddr = pBuffer.ToInt64();

        // Loop through all shares found.
        while(current < entriesRead)
		    {
				  IntPtr data = new IntPtr(pItemAddr);
				  SHARE_INFO_2 shareInfo = (SHARE_INFO_2) Marshal.PtrToStructure(data, importantcontrol);

				  // If the user is attempting to represent a path to a device (disk, serial port, ...),
				  // ignore this share.
				  if (shareInfo.shi2_type != 0)
				  {
					  current++;
					  pItemAddr += itemSize;
					  continue;
				  }
				  // Determine if it contains the resource path.
				  if (((resourcePath + '\\').ToLower().IndexOf((shareInfo.shi2_path).ToLower() + '\\')) != -1)
				  {
					  // Swaps the matched local share path prefix for the share name, e.g.
					  // C:\Data\x with share "data" on C:\Data gives \\host\data\x.
					  networkPath = "\\\\" + Dns.GetHostName() + "\\" + shareInfo.shi2_netname + resourcePath.Substring(shareInfo.shi2_path.Length);
					  break;
				  }
				  current++;
				  pItemAddr += itemSize;
			  }

			  // If it cannot be represented in UNC, check if it's mounted locally as a network drive.
			  if (networkPath == null)
			  {
				  // Takes the drive part such as "X:"; assumes the path starts with a drive
				  // letter.
				  string drive = resourcePath.Substring (0, 2);

				  StringBuilder mpOut = new StringBuilder( 260 );
				  int intSize = mpOut.Capacity;

				  int returnCode = Kernel32.GetDriveType( drive ); // DriveType == 4, REMOTE
				  int mprReturnCode = Win32.Mpr.WNetGetConnection(drive, mpOut, ref intSize);


			      // Both calls are repeated here; the earlier results are kept only for the debug
			      // log.
			      if ((Kernel32.GetDriveType(drive) == 4) &&
					  (Win32.Mpr.WNetGetConnection(drive, mpOut, ref intSize) == 0))
				  {
	
					  // Replaces every occurrence of the drive text, not only the leading one.
					  networkPath = resourcePath.Replace(
								  drive,
					    mpOut.ToString());
				  }
				  else 
				  {															  
					  if (Log.IsDebugEnabled)
					  {
						  Log.DebugFormat("GetDriveType() = {0}, WNetGetConnection() = {1}", returnCode.ToString(), mprReturnCode);
					  }
				  }
			  }
		      // If still could not retrieve network path, make one automatically.
		      if (networkPath == null)
			      networkPath = "\\\\" + Dns.GetHostName() + "\\" + resourcePath.Replace(":", "$");			
      }
      catch (System.Exception e)
      {
				// On an exception the path found so far, possibly null, is returned.
				Log.Error(e);
      }
      finally
      {
        // The buffer is allocated by NetShareEnum and must be freed here even when the loop
        // throws.
        Netapi32.NetApiBufferFree(pBuffer);
      }

      // Return the network path found.
			return networkPath;
    }

    /// <summary>
    /// Converts a network path to its equivalent local path.
    /// </summary>
    /// <param name="networkPath">The network path to convert.</param>
    /// <returns>The local representation of the path, or the unchanged
    /// <b>networkPath</b> if it cannot be converted.</returns>
    public string ConvertToLocalPath(string networkPath)
    {
      // Default return value is the network path
      string localPath = networkPath;
      
      // Check to make sure it is a network path
      if (networkPath.StartsWith(@"\\"))
      {
        // Get the network share
        string[] pathComponents = localPath.Substring(2).Split('\\');
        
        // Needs at least host and share components, e.g. \\host\C$.
        if (pathComponents.Length < 2)
          // Invalid path
          return localPath;
        
        // Make sure domain is the same as the local computer
        if (String.Compare ( pathComponents[0], Dns.GetHostName(), true ) != 0)
          return localPath;
    
        // Check if it is a drive and not a another share
        if (pathComponents[1].Length != 2 || pathComponents[1][1] != '$')
        {
          // This is a standard share, not a local drive
          return localPath;
        }
        
        // This network share is a drive, let's convert to local drive
        int index = networkPath.IndexOf(pathComponents[1]);
        // Turns "C$" back into "C:" and keeps the rest after the share, e.g. \\host\C$\Data gives
        // C:\Data.
        localPath = pathComponents[1].Replace('$', ':') + networkPath.Substring(index + 2);
      }
      return localPath;
    }
	}
}
