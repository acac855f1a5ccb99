/*
 * Declares the contract for using attribute mappings on leaves. Mapping tables are built from a
 * configuration list and a DMS file, and they are read for study identity. They are then used to
 * update a leaf whose file is placed through a callback that the caller supplies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface IMapping
    {
        IDmsMetaRepository GetDmsMetaRepository();
        bool IgnoreUnderscores { get; set; }
        bool BypassICHNamingChecking { get; set; }
        CollectionBase ConfigCollection { get; set; }
        string StudyID(Hashtable eCTDMappings);
        string StudyTitle(Hashtable eCTDMappings);
        bool UpdateFileWithMappedValues(ref ILeafObject mainLeaf, Hashtable eCTDMapppings, Action<ILeafObject, string> MoveFileToHref);
        /// <summary>
        /// This overload also takes an elneren and a study file. It takes both the leaf and the
        /// study file by ref, so an implementation can give replacement objects back to the caller.
        /// MoveFileToHref receives the leaf and a string.
        /// </summary>
        bool UpdateFileWithMappedValues(Common.ELNEREN.Base.Interface.IElneren elneren, ref ILeafObject mainLeaf, Hashtable eCTDMapppings, ref Common.ELNEREN.Base.Interface.IStudyFile studyFile, Action<ILeafObject, string> MoveFileToHref);
        object Join(object[] values);
        Hashtable LoadAttributeMappings(CollectionBase aMapList, DmsFile dmsFile);
    }
}
