/*
 * Decides whether the current user can reach a file or folder path and builds the message shown
 * for entries that could not be added. The credential check converts the path to its network form,
 * resolves its volume and asks the DMS helper to log in and look the object up. A failed login
 * always denies access. A successful login grants it when the object is found or the path exists
 * on disk. Both helpers come from injected factories, which are called again on each check.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;

using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.Common.Core.Interface;

using Unity;

namespace VELTATIA.TRS.Pub.Framework.Logic.Utilities
{
    public class FileSystemUtilities : IFileSystemUtilities
    {
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<IDmsHelperUtilities> CreateDmsHelperUtilities { get; set; }

        public FileSystemUtilities() { }

        /// <summary>
        /// TS path case
        /// </summary>
        public bool CheckUserFileSystemCredentials(string fileSystemObject, bool showErrors)
        {
            if (fileSystemObject == null) return false;

            FileSystemUtil fsUtil = new FileSystemUtil();
            var networkPath = fsUtil.ConvertToNetworkPath(fileSystemObject);
            // The volume and the object lookup both use the network form of the path, not the path
            // as given.
            var vol = GetServiceHelper().DmsManager.GetDmsVolumeFromFullPath(networkPath);
            bool couldLogin;
            var dmsObj = CreateDmsHelperUtilities().FlexibleGetDmsObject(vol, networkPath, out couldLogin);
            // A failed login returns false even when the path exists on disk.
            if (couldLogin)
            {
                // A successful login that finds no DMS object still succeeds when the file system
                // can see either form of the path.
                if (dmsObj == null)
                {
                    // Both the original path and its network form are checked, because either form
                    // may be the one that resolves.
                    if (!Directory.Exists(fileSystemObject) &&
                        !File.Exists(fileSystemObject) &&
                        !Directory.Exists(networkPath) &&
                        !File.Exists(networkPath))
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds one line per entry. Every element must be a string, or the cast inside the loop
        /// throws.
        /// </summary>
        public string CreatePermissionsErrorMessage(ArrayList filesNotAdded)
        {
            var sb = new StringBuilder();
            // The header ends with a blank line, so the listed entries start two lines below it.
            sb.Append("The following file(s) and/or folder(s) were not added: \n\n");

            foreach (string s in filesNotAdded)
            {
                sb.Append(s + "\n");
            }
            sb.Append("\n This is most likely a permissions issue.  Please check that you have access to these file(s) and/or folder(s), as well as the appropriate Publisher user mappings and try again.");

            return sb.ToString();
        }
    }
}
