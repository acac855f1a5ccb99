/*
 * Declares a novel excipient item with name, folder name, type and a free Tag object. Its members
 * read such items from a node group, create them there, test whether one exists and build one from
 * a MetaDataGroupAckInfo and an ISubmission.
 */
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Integration.Core.Model;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.ICH.Base.Interface
{
    public interface INovelExcipient
    {
        string[] TemplateNodeIds { get; }
        string Name { get; set; }
        string FolderName { get; set; }
        object Tag { get; set; }
        string TypeICH { get; set; }
        string GetFolderNameByHref(string href);
        INovelExcipient[] GetNovelExcipients(INodeGroup ichNodeGroup);
        /// <summary>
        /// One of three overloads: this one takes plain name strings, the next takes
        /// INovelExcipient items, and the last adds a user name.
        /// </summary>
        void CreateNovelExcipients(string[] novelExcipients, INodeGroup ichNodeGroup);
        void CreateNovelExcipients(INovelExcipient[] novelExcipients, INodeGroup ichNodeGroup);
        void CreateNovelExcipients(INovelExcipient[] novelExcipients, INodeGroup ichNodeGroup, string userName);
        bool IsNovelExcipientExists(INovelExcipient newNovelExcipient, INodeGroup ichNodeGroup);
        void CreateExcipient(Hashtable product, string[] excipients, INodeGroup ng32p);
        string GetNovelExcipientFolderName(string novel, INodeGroup ichNodeGroup);
        INovelExcipient CreateNovelExcipient(MetaDataGroupAckInfo metaDataInfo, ISubmission submission);
    }
}
