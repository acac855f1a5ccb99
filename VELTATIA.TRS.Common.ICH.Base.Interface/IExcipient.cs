/*
 * Declares an excipient item with a name, product, settable folder name and template node ids,
 * plus members that update folders under a node group, compare old and new excipient arrays and
 * test a folder.
 */
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.ICH.Base.Interface
{
    public interface IExcipient
    {
        string Name { get; }
        string FolderName { get; set; }
        string Product { get; }
        string[] TemplateNodeIds { get; }
        void UpdateExcipientFolders(INodeGroup nodeGroup, IExcipient[] newExcipients);
        IExcipient[] GetMissedExcipients(IExcipient[] oldExcipients, IExcipient[] newExcipients);
        bool IsControlOfExcipient(IFolderObject folder, Hashtable htProduct, string excipientName);
    }
}
