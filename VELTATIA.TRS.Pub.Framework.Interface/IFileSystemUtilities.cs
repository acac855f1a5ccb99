using System.Collections;

namespace VELTATIA.TRS.Pub.Framework.Interface
{
    /// <summary>
    /// Interface to define the file system utilities methods.
    /// </summary>
    public interface IFileSystemUtilities
    {
        /// <summary>
        /// Checks the user file system credentials.
        /// </summary>
        /// <param name="fileSystemObject">The file system object.</param>
        /// <param name="showErrors">if set to <c>true</c> [show errors].</param>
        /// <returns>bool indicating if the user is authenticated to the file share</returns>
        bool CheckUserFileSystemCredentials(string fileSystemObject, bool showErrors);

        /// <summary>
        /// Method to create the permissions error message.
        /// </summary>
        /// <param name="filesNotAdded">The files that could not be added.</param>
        /// <returns>The error message.</returns>
        string CreatePermissionsErrorMessage(ArrayList filesNotAdded);
    }
}
