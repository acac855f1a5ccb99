/*
 * Contract for the publication explorer's logic. It covers privilege checks and assignment for
 * objects, publications and products, renaming nodes, asynchronous saving, finding submissions and
 * sorting hashtable values. It exposes the services and the factories it works with.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables.PublicationIntegration;

namespace VELTATIA.TRS.Pub.Main.Interface
{
    public interface IPublicationExplorerLogic
    {
        /// <summary>
        /// read, modify and delete are out parameters, so all three hold values after any normal
        /// return, alongside the returned bool.
        /// </summary>
        bool GetPrivilegesForObject(object privObj, out bool read, out bool modify, out bool delete);

        bool GetPrivilegesForPublication(IPublication privObj);

        void AssignPrivilegeToNewPubObj(object o);

        void RefreshPrivilegesHashtables();

        void UpdateNode(object obj, string newName);

        /// <summary>
        /// Asynchronous. The token lets the caller ask for the save to be cancelled, and the result
        /// comes back as a PublicationResultType.
        /// </summary>
        Task<PublicationResultType> SavePublication(ICustomObject customObject, CancellationToken isCancelToken);

        ISubmission FindSubmission(long applicationId, long submissionId);

        ICollection GetSortedHashValues(Hashtable ht);

        bool HasAccessPrivilege(long pubId, AccessPrivileges accessPrivileges);

        bool HasAdminPrivilege(long productId, AdminPrivileges adminPrivileges);

        IServiceHelper ServiceHelper { get; }

        IPublication PublicationService { get; }

        /// <summary>
        /// A factory returning an IPublication on each call, unlike the single PublicationService
        /// property above.
        /// </summary>
        Func<IPublication> GetPublicationService { get; }

        Func<IProduct> GetProductService { get; }

        Func<IPublicationType> GetPublicationTypeService { get; }

        Func<ICategory> GetCategoryService { get; }

        Func<ICustomObject> GetCustomObject { get; }
    }
}
