/*
 * Wraps an annotation group record in DataModel and stores or looks it up through the annotation
 * group repository, which the container supplies as a factory. The name and key properties read
 * and write DataModel directly, and setting the key also sets the inherited ID, so InsertDb keeps
 * both in step when it writes back the key the repository returns. InsertAnnotGroup creates a
 * group from a name, while GetAnnotGroupKey resolves a name to a key and is what the relationship
 * class calls before deleting a link.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections;
using System.Data;
using Unity;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    public class VlmAnnotGroup : IdObject, IDbObject, IWCFObject<LmAnnotationgroup>
    {
        [Dependency]
        public Func<IDBAnnotationGroupRepository> GetDBAnnotationGroupRepository { get; set; }

        public LmAnnotationgroup DataModel { get; set; } = new LmAnnotationgroup();
        [InjectionConstructor]
        public VlmAnnotGroup() { }

        /// <summary>
        /// Reads as empty rather than null when the model has no name yet.
        /// </summary>
        public string AnnotGroupName { get => DataModel.AnnotationgroupName ?? string.Empty; set => DataModel.AnnotationgroupName = value; }
        public long AnnotGroupKey
        {
            get => DataModel.AnnotationgroupKey != 0 ? DataModel.AnnotationgroupKey : 0;
            set { DataModel.AnnotationgroupKey = value; ID = value; }
        }
        public void InsertDb()
        {
            AnnotGroupKey = GetDBAnnotationGroupRepository.Invoke().AddNew(DataModel).Value;
        }

        public void DeleteDb() { }

        public void UpdateDb() { }

        /// <summary>
        /// Only the name is copied from the row; the key and ID keep whatever values they had.
        /// </summary>
        public void Db2Object(DataRow row)
        {
            AnnotGroupName = Convert.ToString(row["ANNOTATIONGROUP_NAME"]);
        }

        public Hashtable Object2Db()
        {
            Hashtable hash = new Hashtable();
            hash["ANNOTATIONGROUP_KEY"] = AnnotGroupKey;
            hash["ANNOTATIONGROUP_NAME"] = AnnotGroupName;
            return hash;
        }

        public bool InsertAnnotGroup(string annotGroupName)
        {
            AnnotGroupName = annotGroupName;

            InsertDb();
            // Success is judged only by a positive key, so a key of 0 or less returns false.
            return AnnotGroupKey > 0;
        }
        public long GetAnnotGroupKey(string groupName)
        {
            DataSet descriptorDataSet = GetDBAnnotationGroupRepository.Invoke().GetAnnotationGroupKey(groupName);
            DataRowCollection rows = descriptorDataSet.Tables[0].Rows;
            // Exactly one match is required: no rows, or two rows with the same name, both give 0,
            // which callers read as not found.
            if (rows.Count == 1)
            {
                DataRow row = rows[0];
                return Convert.ToInt64(row["ANNOTATIONGROUP_KEY"]);
            }

            return 0;
        }

        public LmAnnotationgroup Data2Object(DataRow row)
        {
            return row.ConvertToModel<LmAnnotationgroup>();
        }
    }
}
