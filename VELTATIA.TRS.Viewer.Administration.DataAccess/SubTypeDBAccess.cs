/*
 * Stores and reads non-eCTD subtype rows and finds the dossiers tied to a subtype. Reads go
 * through Read, which maps each VWR_Subtype row to a Subtype, and inserts and updates share the
 * parameter list from Values. RELATED_DOSSIERS finds a subtype's dossiers by matching their
 * DossierSubtype to the subtype's current Type, and serves both the dossier delete and the
 * favorite check.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Viewer.Administration.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Utilities;
using DbParameter = VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter;

namespace VELTATIA.TRS.Viewer.Administration.DataAccess
{
    /// <summary>
    /// The subtypes of the non-eCTD dossiers, in VWR_Subtype, in their order. A non-eCTD dossier is
    /// related to a subtype by its DossierSubtype, the subtype's Type. Flags are stored as 0/1.
    /// </summary>
    public class SubTypeDBAccess : GeneralDBAccess, ISubTypeDBAccess
    {
        private const string SELECT = "SELECT * FROM VWR_Subtype";
        /// <summary>
        /// Its one '?' is the SubtypeKey. It reads the Type through the subtype row, so it finds
        /// nothing once that row is deleted, and after a rename it no longer finds dossiers still
        /// carrying the old Type.
        /// </summary>
        private const string RELATED_DOSSIERS = "SELECT DossierKey FROM VWR_ArchiveDossier WHERE DossierType = 'Non-eCTD' AND DossierSubtype IN (SELECT Type FROM VWR_Subtype WHERE SubtypeKey = ?)";

        public SubTypeDBAccess()
        {
        }

        public SubTypeDBAccess(bool usingTransaction)
            : base(usingTransaction)
        {
        }

        public List<Subtype> GetSubtypes()
        {
            // SubtypeKey breaks ties, so subtypes with the same order keep a fixed sequence.
            return Read(SELECT + " ORDER BY SubtypeOrder, SubtypeKey", new List<DbParameter>());
        }

        public Subtype GetSubtype(int key)
        {
            return Read(SELECT + " WHERE SubtypeKey = ?", new List<DbParameter> { P("SubtypeKey", key) }).FirstOrDefault();
        }

        public int InsertSubtype(Subtype subtype)
        {
            // Returns the affected row count; the new key is not read back, so subtype.Key stays
            // as it was.
            return _dbAccess.ExecuteNonQuery("INSERT INTO VWR_Subtype (Type, Criteria, DNPLevel, IsAutoMatch, SubtypeOrder) VALUES (?, ?, ?, ?, ?)", Values(subtype));
        }

        public int UpdateSubtype(Subtype subtype)
        {
            var parameters = Values(subtype);
            // The key goes last, after the five SET values, to match the WHERE placeholder.
            parameters.Add(P("SubtypeKey", subtype.Key));
            return _dbAccess.ExecuteNonQuery("UPDATE VWR_Subtype SET Type = ?, Criteria = ?, DNPLevel = ?, IsAutoMatch = ?, SubtypeOrder = ? WHERE SubtypeKey = ?", parameters);
        }

        public int DeleteSubtype(int subtypeKey)
        {
            // Deletes only the subtype row; DeleteDossiersRelatedToSubType must run before it,
            // because that lookup reaches the dossiers through this row.
            return _dbAccess.ExecuteNonQuery("DELETE FROM VWR_Subtype WHERE SubtypeKey = ?", new List<DbParameter> { P("SubtypeKey", subtypeKey) });
        }

        public void UpdateOrder(int subtypeKey, int order)
        {
            // The affected row count is discarded, so an unknown key passes without notice.
            _dbAccess.ExecuteNonQuery("UPDATE VWR_Subtype SET SubtypeOrder = ? WHERE SubtypeKey = ?", new List<DbParameter> { P("SubtypeOrder", order), P("SubtypeKey", subtypeKey) });
        }

        /// <summary>Deletes the non-eCTD dossiers of the subtype as the dossier data access deletes a dossier (its favorites and grants with it).</summary>
        public void DeleteDossiersRelatedToSubType(int subtypeKey)
        {
            // The keys are read into a table before the first delete starts.
            foreach (DataRow row in _dbAccess.ExecuteQuery(RELATED_DOSSIERS, new List<DbParameter> { P("SubtypeKey", subtypeKey) }).Rows)
            {
                // A dossier data access ends its session with the delete, so each dossier takes one of its own.
                DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { false }).DeleteDossier(Util.Db2Long(row["DossierKey"]));
            }
        }

        /// <summary>Whether a user keeps a non-eCTD dossier of the subtype as a favorite.</summary>
        public bool ExistNonEctdDossiersSetFavorite(int subtypeKey)
        {
            // Counts favorite rows of every user; the nested RELATED_DOSSIERS brings the only
            // placeholder, the SubtypeKey.
            return _dbAccess.ExecuteScalar("SELECT COUNT(*) FROM VWR_FavoriteDossier WHERE DossierKey IN (" + RELATED_DOSSIERS + ")",
                new List<DbParameter> { P("SubtypeKey", subtypeKey) }) > 0;
        }

        private static List<DbParameter> Values(Subtype subtype)
        {
            // The order matches both the INSERT column list and the UPDATE SET list; IsAutoMatch
            // is written as 1 or 0.
            return new List<DbParameter>
            {
                P("Type", subtype.Type), P("Criteria", subtype.Criteria), P("DNPLevel", subtype.DNPLevel),
                P("IsAutoMatch", subtype.IsAutoMatch ? 1 : 0), P("SubtypeOrder", subtype.Order)
            };
        }

        private List<Subtype> Read(string sql, List<DbParameter> parameters)
        {
            return _dbAccess.ExecuteQuery(sql, parameters).Rows.Cast<DataRow>().Select(row => new Subtype
            {
                Key = Util.Db2Int(row["SubtypeKey"]),
                Type = Util.Db2String(row["Type"]),
                Criteria = Util.Db2String(row["Criteria"]),
                DNPLevel = Util.Db2Int(row["DNPLevel"]),
                IsAutoMatch = Util.Db2Bool(row["IsAutoMatch"]),
                Order = Util.Db2Int(row["SubtypeOrder"])
            }).ToList();
        }

        private static DbParameter P(string name, object value)
        {
            return new DbParameter { Name = name, Value = value };
        }
    }
}
