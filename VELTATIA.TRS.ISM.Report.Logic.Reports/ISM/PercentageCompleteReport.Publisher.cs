using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.ISM
{
    public partial class PercentageCompleteReport
    {
        /// <summary>
        /// Returns a SortedList that maps each outline ("publication/volume") to an ArrayList of
        /// Items, one for each document and placeholder node in tree order. The list is empty when
        /// the publication is not found or the user has no access to it (then marked as denied).
        /// </summary>
        public SortedList GetDataFromPublisher(string pubName)
        {
            SortedList ds = new SortedList();
            IPublication listed = null;
            foreach (IPublication publication in Publications)
            {
                if (publication.Name == pubName)
                {
                    listed = publication;
                    break;
                }
            }
            if (listed == null)
                return ds;

            IPublication pub = Publication.Open(listed.ID, ReportUtility.ServiceHelper.LoginService.User);
            IPrivileges iPri = pub.Privileges;
            if (iPri == null || iPri.GetPrivilegeFlag(typeof(AccessPrivileges)) == 0)
            {
                ShowPubPrivilegeMessage(pub);
                isFullPrivilegePub = false;
                return ds;
            }

            for (IPubNode node = pub.RootNode?.NextNode; node != null; node = node.NextNode)
            {
                bool isPlaceholder = node is IPlaceholderNode;
                if (!isPlaceholder && !(node is IDocumentNode))
                    continue;

                Items items = new Items();
                items.nodeType = isPlaceholder ? "Placeholder" : "Document";
                items.nodeTitle = node.Name;
                items.extraInfo = node.NodeNumber ?? string.Empty;

                // As for applications, a node whose rendition cannot be read is still listed,
                // with empty DMS fields.
                try
                {
                    IDmsRendition rendition = node.Document?.DmsRendition;
                    if (rendition != null)
                    {
                        items.dms = rendition.Dms;
                        items.repository = rendition.Volume;
                        items.documentID = rendition.VersionID;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message, ex);
                }

                string key = pub.Name + "/" + (node.Volume != null ? node.Volume.Name : string.Empty);
                if (!ds.ContainsKey(key))
                    ds[key] = new ArrayList();
                ((ArrayList)ds[key]).Add(items);
            }
            return ds;
        }
    }
}
