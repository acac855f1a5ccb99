/*
 * Declares a factory that builds an IPublication from a DataSet and creates its parts, such as
 * master page, cover pages, publication type and tab, from numeric keys. A separate singleton
 * contract holds a shared Hashtable of messages.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IPublicationFactory   
    {
        Hashtable HtVolumes { get; }
        ILog StaticLogger { get; }
        /// <summary>
        /// Open takes a whole DataSet instead of a key. The user argument defaults to null.
        /// </summary>
        IPublication Open(DataSet ds, IUser user = null);
        /// <summary>
        /// Returns one ArrayList and fills separate error and warning lists through out parameters.
        /// </summary>
        ArrayList GetFormattedMessages(out ArrayList errors, out ArrayList warnings);
        void CreateDmsDocuments();

        IMasterPage CreateMasterPage(long masterPageKey);
        ICoverPage CreateCoverPage(long coverPageKey);
        ICoverPage CreateDefaultNodeCoverPage(long nodeCoverPageKey);
        SortedList CreateVolumes();
        IPublicationType CreatePubType(long publicationTypeKey);
        ITab CreateTab(long tabKey);
        CollectionBase CreateTables();
        void CreateMetaDataEntries();
        void CreateNodes();
    }

    public interface IPublicationFactorySingleton
    {
        Hashtable Messages { get; set; }
    }

}
