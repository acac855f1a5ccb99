using ObjectType = VELTATIA.TRS.DB.Interface.Tables.ObjectType;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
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
    public interface IGrantedSubmission
    {
        IGrantedSubmission CreateGrantedSubmission(ISubmission submission, IPrivileges priv);
        IGrantedSubmission CreateGrantedSubmission();
        ISubmission Submission { get; set; }
        ObjectType TargetObjectType { get; set; }
        long ProductID { get; set; }
        IPrivileges Privileges { get; set; }
        IIdObject Object { get; set; }
        IPrivileges GetGrantedPrivilege(IEnumerable rows);
        IPrivileges GetGrantedPrivilege(DataSet dsPriv, int objecttype, long objectkey, long userkey);
        DataSet GetGrantedObjectDataSet(ISecurityObject secu, bool combined, long productId, params ObjectType[] objectTypes);
        void Grant(ISecurityObject user);
        IGrantedObject CreateGrantedObject(long productId, ObjectType objectType, IIdObject o, IPrivileges p);
        IPrivileges GetCombinedSubmissionPrivilege(IRegionalObject regional, DataSet dsPriv, ISubmission sub, ISecurityObject user);
        IPrivileges GetCombinedSubmissionPrivilege(IRegionalObject regional, DataSet dsPriv, long appID, long subID, ISecurityObject user);
        DataSet GetAllPrivilgeDataSet(ISecurityObject secu, bool combined, long appid, long subid);
        DataSet GetAllPrivilgeDataSetWithoutApplication(ISecurityObject secu, bool combined);
        CollectionBase GetGrantedSubmissions(IEctdApplication app,ISecurityObject user, bool combined);
        CollectionBase GetSubmissionsWithCombinedPrivilge(ISecurityObject user, IEctdApplication app);
        CollectionBase GetSubmissionsWithCombinedPrivilge(ISecurityObject user, IEctdApplication app, bool sortOnID);
        CollectionBase GetSubmissionsWithCombinedPrivilge(ISecurityObject user,IEctdApplication app, bool sortOnID, CollectionBase allSubs);
        bool HasPrivilege(IUser user, long appid, long subid, AccessPrivileges privCode);
        IPrivileges GetGrantedPrivilege(DataRowView[] rows);
    }
}
