using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Linq;
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IGrantedEctdApplication
    {
        IPrivileges Privileges { get; set; }
        void Initialize();
        IEctdApplication Application { get; set; }
        IIdObject Object { get; set; }
        ObjectType TargetObjectType { get; set; }
        long ProductID { get; set; }
        void Grant(ISecurityObject user);
        IPrivileges GetGrantedPrivilege(IEnumerable rows);
        IPrivileges GetGrantedPrivilege(DataSet dsPriv, int objecttype, long objectkey, long userkey);
        System.Data.DataSet GetGrantedObjectDataSet(ISecurityObject secu, bool combined, long productId, params ObjectType[] objectTypes);
        IGrantedObject CreateGrantedObject(long productId, ObjectType objectType, IIdObject o, IPrivileges p);
        bool IsGrantedUserToAnyApplication(VELTATIA.TRS.Common.Security.Interface.ISecurityObject user, bool combined);
        System.Collections.CollectionBase GetGrantedApplications(ISecurityObject user, bool combined);
        System.Collections.CollectionBase GetGrantedApplications(ISecurityObject user, bool combined, bool includeDeletedApp);
        CollectionBase GetGrantedApplicationsByRegions(ISecurityObject user, bool combined, string regions, bool includedVersion= false);
        System.Collections.CollectionBase GetGrantedApplicationsCloneSelections(ISecurityObject user, bool combined);
        IGrantedEctdApplication GetGrantedApplication(ISecurityObject user, bool combined, string appName);
        System.Data.DataSet GetAllPrivilgeDataSet(ISecurityObject secu, bool combined, long appid);
        IGrantedEctdApplication GetGrantedApplication(ISecurityObject user, bool combined, IEctdApplication app);
        IPrivileges GetGrantedPrivilege(DataRowView[] rows);
    }
}
