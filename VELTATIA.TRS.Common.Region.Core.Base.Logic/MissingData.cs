/*
 * Wraps one missing-data record held in a VelvovoMissingdata model and maps its properties
 * straight onto that model. InsertDb, UpdateDb and DeleteDb pass the model or ID to a repository
 * obtained from the injected factory on every call. GetMissingData loads all rows for a mapping
 * key and turns each into a new instance through the injected object factory and Data2Object. ID
 * must be set by InsertDb or Data2Object before DeleteDb can target a row.
 */
using System;
using System.Collections;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using Unity;




namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class MissingData : NameObject, IMissingData
    {
        [Dependency]
        public Func<IMissingData> GetMissingDataObject { get; set; }
        /// <summary>
        /// Returns null when no factory was injected, so GetMissingData needs it to be set.
        /// </summary>
        public IMissingData CreateMissingData()
        {
            if (GetMissingDataObject != null) return GetMissingDataObject();
            return null;
        }

        [Dependency]
        public Func<IDBMissingDataRepository> DBMissingDataRepository { get; set; }


       //create velvovo missing data table model
        public VelvovoMissingdata DataModel { get; set; } = new VelvovoMissingdata();
        public MissingData()
        {
        }
        /// <summary>
        /// A null assigned here is stored as 0 in the model.
        /// </summary>
        public long? SubPubMappingKey
        {
            get { return DataModel.Subpubkey; }
            set { DataModel.Subpubkey = value.GetValueOrDefault(); }
        }

        public long MissingDataKey
        {
            get { return (long)DataModel.Missingdatakey; }
            set { DataModel.Missingdatakey = (int)value; }
        }

        public string NodeName
        {
            get {return DataModel.Nodename ;}
            set { DataModel.Nodename = value; }
        }

        public string FileName
        {
            get { return DataModel.Filename; }
            set { DataModel.Filename = value; }
        }

        /// <summary>
        /// The key returned by AddNew becomes ID, so a later DeleteDb removes this new row.
        /// </summary>
        public void InsertDb()
        {
            ID = DBMissingDataRepository().AddNew(DataModel).Value;
        }
        public void UpdateDb()
        {
            DBMissingDataRepository().Update(DataModel);
        }
        public void DeleteDb()
        {
            DBMissingDataRepository().Delete(this.ID);
        }
        /// <summary>
        /// Replaces the whole model with the row's values instead of merging them, and takes ID
        /// from the row's Datakey.
        /// </summary>
        public VelvovoMissingdata Data2Object(DataRow row)
        {
           DataModel = row.ConvertToModel<VelvovoMissingdata>();
           ID = DataModel.Datakey;
           return DataModel;
        }

        public ArrayList GetMissingData(long subpubMappingKey)
        {
            var dsMissingData = DBMissingDataRepository().GetMissingDatasByMappingKey(subpubMappingKey);
            ArrayList alResult = new ArrayList();
            foreach (DataRow dr in dsMissingData.Tables[0].Rows)
            {
                var missingData = CreateMissingData();
                missingData.Data2Object(dr);
                alResult.Add(missingData);
            }
            return alResult;
        }

    }
}
