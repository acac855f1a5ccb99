using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Pub.Framework.Interface
{
    /// <summary>
    /// This interface contains methods to perform actions on DMS objects.
    /// </summary>
    public interface IDmsHelperUtilities
    {
        /// <summary>
        /// This method validates a DMS object.  If invalid, it attempts to login and retrieve again.
        /// </summary>
        /// <param name="vol">The DMS Volume object.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="couldLogin">True if could login; false otherwise.</param>
        /// <returns>The DmsObject.</returns>
        DmsObject FlexibleGetDmsObject(DmsVolume vol, string fileName, out bool couldLogin);

        /// <summary>
        /// Method to get the PDF content type.
        /// </summary>
        /// <param name="file">The DMS file object.</param>
        /// <returns>The valid content type found otherwise null.</returns>
        string GetPdfContentType(DmsFile file);

        /// <summary>
        /// Method to check if content type is PDF.
        /// </summary>
        /// <param name="dmsFile">DMS File.</param>
        /// <returns>True if content type is PDF; false otherwise.</returns>
        bool HasPdfContentType(DmsFile dmsFile);

        /// <summary>
        /// Method to check content type.
        /// </summary>
        /// <param name="dmsFile">DMS File.</param>
        /// <param name="checkType">Given content type to check for.</param>
        /// <returns>True if matches; false otherwise.</returns>
        bool HasContentType(DmsFile dmsFile, string checkType);

        /// <summary>
        /// Method to get the DMS folder object by given path.
        /// </summary>
        /// <param name="path">The path to folder</param>
        /// <returns>DmsFolder object.</returns>
        DmsFolder GetDmsFolderFromPath(string path);

        /// <summary>
        /// Method to get the DmsRendition object.
        /// </summary>
        /// <param name="pubNode">The publication node object.</param>
        /// <returns>The DmsRendition object.</returns>
        IDmsRendition GetDmsRendition(IPubNode pubNode);

        /// <summary>
        /// Method to get the DmsFile versions
        /// </summary>
        /// <param name="pubNode">The publication node object.</param>
        /// <returns>The list of versions by ManifestName.</returns>
        IList<string> GetDmsFileVersions(IPubNode pubNode);
    }
}
