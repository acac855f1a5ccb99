/*
 * Contract for a mapping record that ties an IUser to a separate IEncodeString password. It has
 * its own id, data model, and insert, update and delete calls. Lists come back as an untyped
 * CollectionBase, optionally narrowed by location.
 */
using System.Collections;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Security.Interface
{
    public interface IUserMapping
    {
        long ID { get; set; }

        VelvovoUsermapping DataModel { get; set; }

        IUser User { get; set; }

        IEncodeString UserPassword { get; set; }

        IUserMapping CreateUserMapping();

        CollectionBase GetUserMappingList(IUser user);

        CollectionBase GetUserMappingList(IUser user, string location);

        void InsertDb();

        void UpdateDb();

        void DeleteDb();
    }
}
