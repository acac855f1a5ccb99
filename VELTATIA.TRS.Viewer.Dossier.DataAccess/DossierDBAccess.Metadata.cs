using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>
    /// The indexed metadata of a dossier's submissions (VWR_Indx_Metadata by the names of
    /// VWR_Indx_AttributeName), as the metadata dialog reads it.
    /// </summary>
    public partial class DossierDBAccess
    {
        /// <summary>
        /// The metadata values of the dossier's submissions, each with its sequence number, a sequence
        /// after the other; with a dossier type, only the submissions of that type (or of none).
        /// </summary>
        public List<Metadata> GetSubmissionMetadataByDossier(long dossierKey, string dossierType = null)
        {
            var metadataList = new List<Metadata>();
            if (_dbAccess == null)
            {
                return metadataList;
            }

            IVwrDbCommand vwrDbCmd;
            if (_dbAccess.GetConnectionInstance().Provider == "Postgre")
            {
                vwrDbCmd = _dbAccess.GetCommandInstance("select * from fnVwrGetSubmissionMetadataByDossier(?);");
            }
            else
            {
                vwrDbCmd = _dbAccess.GetCommandInstance("spVwrGetSubmissionMetadataByDossier");
                vwrDbCmd.CommandType = CommandType.StoredProcedure;
            }
            vwrDbCmd.AddParameter("DossierKey", dossierKey);
            DataTable dTable = _dbAccess.ExecuteQuery(vwrDbCmd);

            foreach (DataRow dRow in dTable.Rows)
            {
                var rowType = dRow["DossierType"] as string;
                if (!string.IsNullOrEmpty(dossierType) && !string.IsNullOrEmpty(rowType) && rowType.Trim() != dossierType)
                {
                    continue;
                }
                metadataList.Add(new Metadata
                {
                    SequenceNumber = dRow["SequenceNumber"].ToString(),
                    Name = dRow["AttrName"].ToString(),
                    Value = dRow["Value"].ToString()
                });
            }

            return metadataList;
        }
    }
}
