/*
 * Declares node-number parsing, which may rewrite the caller's title through its ref parameter,
 * and correction of a package leaflet template node id.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;


namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IPubFromEctdWorker
    {
        string ParseNodeNumber(ref string title, int order, int depth, string parentNodeNumber, string type, FolderType fType);
        string CorrectPackageLeafletTemplateNodeId(string elementName, string folderTemplateNodeId);
    }
}
