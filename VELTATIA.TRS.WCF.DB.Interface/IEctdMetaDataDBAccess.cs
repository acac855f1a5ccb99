/*
 * Repository over EctdMetadata that adds value lists by metadata name and DataSet queries by
 * application, template node and parent inclusion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IEctdMetaDataDBAccess : IRepository<EctdMetadata>
    {
        IList<string> GetMetaDataList(string metadataName);
        /// <summary>
        /// Takes any enumerable of submission keys plus the name of the sequence-number metadata,
        /// and returns a single int.
        /// </summary>
        int GetFirstSequenceNumber(IEnumerable<long> submissionKeys, string sequenceNumberMDName);
        DataSet GetMetadatas(long applicationId, string templateNodeId);
        DataSet GetAllEctdSubmissionMetaDatas();
        DataSet GetMetadatasIncludePrimary(bool includeParent, long applicationId);
    }
}
