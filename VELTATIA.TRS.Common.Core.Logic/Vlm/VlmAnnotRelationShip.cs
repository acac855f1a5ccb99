/*
 * Represents the link between one annotation and one annotation group, held in DataModel and
 * written through the relationship repository. Setting AnnotationKey also sets the inherited ID,
 * while the group key lives only in the model. Deleting works by group name:
 * DeleteAnnotRelationShip first resolves the name to a key through a fresh VlmAnnotGroup, then
 * fills both keys into the model before the repository removes the matching row.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections;
using System.Data;
using Unity;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    public class VlmAnnotRelationShip : IdObject, IDbObject, IWCFObject<LmAnnotationrelationship>
    {
        public LmAnnotationrelationship DataModel { get; set; } = new LmAnnotationrelationship();

        [InjectionConstructor]
        public VlmAnnotRelationShip() { }

        public long AnnotationKey
        {
            get => DataModel.AnnotationKey;
            set { DataModel.AnnotationKey = value; ID = value; }
        }

        public long AnnotationGroupKey
        {
            get => DataModel.AnnotationgroupKey;
            set => DataModel.AnnotationgroupKey = value;
        }

        [Dependency]
        public Func<VlmAnnotGroup> CreateVcmAnnotGroup { get; set; }

        [Dependency]
        public Func<IDBAnnotationRelationshipRepository> GetDBAnnotationRelationshipRepository { get; set; }

        public void InsertDb()
        {
            // The value the repository returns after adding replaces AnnotationKey, and so ID too.
            AnnotationKey = GetDBAnnotationRelationshipRepository.Invoke().AddNew(DataModel).Value;
        }
        public void DeleteDb()
        {
            GetDBAnnotationRelationshipRepository.Invoke().DeleteDbObject(DataModel);
        }
        public void UpdateDb() { }
        public void Db2Object(DataRow row)
        {
            AnnotationGroupKey = Convert.ToInt64(row["ANNOTATIONGROUP_KEY"]);
            AnnotationKey = Convert.ToInt64(row["ANNOTATION_KEY"]);
        }

        public Hashtable Object2Db()
        {
            Hashtable hash = new Hashtable();
            hash["ANNOTATIONGROUP_KEY"] = AnnotationGroupKey;
            hash["ANNOTATION_KEY"] = AnnotationKey;
            return hash;
        }

        public bool InsertAnnotRelationShip(long annotKey, long annotGroupKey)
        {
            AnnotationKey = annotKey;
            AnnotationGroupKey = annotGroupKey;

            InsertDb();
            // True for any non-zero key, including negative ones.
            return AnnotationKey != 0;
        }

        public bool DeleteAnnotRelationShip(long annotKey, string annotGroupName)
        {
            VlmAnnotGroup annotationGroup = CreateVcmAnnotGroup.Invoke();
            long annotGroupKey = annotationGroup.GetAnnotGroupKey(annotGroupName);

            // A name without exactly one match gives 0 here, so nothing is deleted and false is
            // returned.
            if (annotGroupKey < 1)
            {
                return false;
            }

            AnnotationKey = annotKey;
            AnnotationGroupKey = annotGroupKey;

            DeleteDb();
            // The result depends only on the annotKey passed in: with annotKey 5 it returns true
            // after the delete call, and with 0 it returns false.
            return AnnotationKey != 0;
        }
        public LmAnnotationrelationship Data2Object(DataRow row)
        {
            return row.ConvertToModel<LmAnnotationrelationship>();
        }
    }
}
