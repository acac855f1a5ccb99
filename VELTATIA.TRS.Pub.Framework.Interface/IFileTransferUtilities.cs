using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Pub.Framework.Interface
{
    /// <summary>
    /// Interface class for the file transfer utilities logic layer.
    /// </summary>
    public interface IFileTransferUtilities
    {
        /// <summary>
        /// Method to copy physical files.
        /// </summary>
        /// <param name="srcObj">The source document.</param>
        /// <param name="fileName">The file name to copy.</param>
        /// <returns>True.</returns>
        bool CopyFiles(IDmsDocument srcObj, ref string fileName);

        /// <summary>
        /// This method copies physical files.
        /// </summary>
        /// <param name="srcRnd">The source rendition document.</param>
        /// <param name="fileName">The file to copy.</param>
        /// <returns>True.</returns>
        bool CopyFiles(IDmsRendition srcRnd, ref string fileName);

        /// <summary>
        /// This method copies physical files.
        /// </summary>
        /// <param name="doc">The document object.</param>
        /// <param name="fileName">The file to copy.</param>
        /// <returns>True.</returns>
        bool CopyFiles(IDocument doc, string fileName);

        /// <summary>
        /// This method copies physical files.
        /// </summary>
        /// <param name="doc">The document object.</param>
        /// <param name="fileName">The filename being copied.</param>
        /// <param name="contentType">The content type.</param>
        /// <returns>True.</returns>
        bool CopyFiles(IDocument doc, ref string fileName, string contentType);

        /// <summary>
        /// Method to get the content type for a given file.
        /// </summary>
        /// <param name="localPath">Path to the file.</param>
        /// <param name="volume">The DMS volume object.</param>
        /// <returns>The content type found otherwise null.</returns>
        string GetContentType(string localPath, DmsVolume volume);

        /// <summary>
        /// Method to copy files to a folder.
        /// </summary>
        /// <param name="localPath">The source folder path.</param>
        /// <param name="dmsFolder">The DMS folder to copy to.</param>
        /// <returns>The DMS file object.</returns>
        DmsFile CopyFiles(string localPath, DmsFolder dmsFolder);

        /// <summary>
        /// Method to copy files to a LiveLink repository.
        /// </summary>
        /// <param name="localPath">Path to the source folder.</param>
        /// <param name="dmsFolder">DMS Folder to copy to.</param>
        /// <returns>The DMS file object.</returns>
        DmsFile CopyLiveLinkFiles(string localPath, DmsFolder dmsFolder);

        /// <summary>
        /// This method copies DMS files to a DMS target folder.
        /// </summary>
        /// <param name="srcObj">PubNodeDmsDocument/RenditionDocument.</param>
        /// <param name="dstFolder">The destinaltion folder.</param>
        /// <returns>The DMS file object.</returns>
        DmsFile CopyFiles(IDmsDocument srcObj, DmsFolder dstFolder);

        /// <summary>
        /// This method copies a DMS source file to a DMS target folder.
        /// </summary>
        /// <param name="rend">The DMS rendition obkect.</param>
        /// <param name="dstFolder">The target folder.</param>
        /// <param name="targetName">The file name.</param>
        /// <returns>The DMS file object.</returns>
        DmsFile CopyFilesUniquely(IDmsRendition rend, DmsFolder dstFolder, string targetName);

        /// <summary>
        /// This method copies a DMS source file to a DMS target folder.
        /// </summary>
        /// <param name="rend">The DMS rendition obkect.</param>
        /// <param name="dstFolder">The target folder.</param>
        /// <param name="targetName">The file name.</param>
        /// <param name="replaceWith">The character to replace with.</param>
        /// <returns>The DMS file object</returns>
        DmsFile CopyFilesUniquely(IDmsRendition rend, DmsFolder dstFolder, string targetName, char replaceWith);
    }
}
