using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.ICH.Base.Logic;

namespace VELTATIA.TRS.Pub.ICH.Base.Interface
{
    /// <summary>
    /// The ICH metadata of a publication as an ICH package serves it: reading a subset (or one
    /// item of it), adding, updating, deleting and ordering items.
    /// </summary>
    public interface IClientIchMetadata : IDisposable
    {
        Task<object> Retrieve(IPublication publication, string subset);

        Task<object> Retrieve(IPublication publication, string subset, long id);

        /// <summary>
        /// Runs the named retrieval (information) with its parameters.
        /// </summary>
        Task<object> Retrieve(IPublication publication, string information, string[] parameters);

        Task<object> Add(IPublication publication, string ichInformation, List<MetaDataObject> value);

        Task<object> Update(IPublication publication, string regionalInformation, List<MetaDataObject> value);

        Task<object> Delete(IPublication publication, string regionalInformation, long id);

        Task<object> Delete(IPublication publication, string information, long parentId, long id);

        Task<object> SortOrder(IPublication publication, string information, long id, string product);

        Task<object> SortOrder(IPublication publication, string information, long id, string product, List<MetaDataObject> value);
    }
}
