/*
 * Reads and writes val_skippedrule rows by passing QueryTable, inherited from DBAccess, a name,
 * SQL with ? markers, "ValSkippedRule" and the values in the order of the markers. The insert,
 * update and delete statements end in RETURNING skippedrulekey, so each one gets a result table
 * back: AddNew reads the new key from it, and Update and Delete count its rows.
 */
using System;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Data access for val_skippedrule: the rules a validation profile switches off.
    /// </summary>
    public class SkippedRuleDBAccess : DBAccess, ISkippedRuleDBAccess
    {
        public override string Name => "SKIPPEDRULE";

        public long? AddNew(ValSkippedRule param)
        {
            DataTable table = QueryTable("AddNew", "INSERT INTO val_skippedrule (profilekey, rulename) VALUES (?, ?) RETURNING skippedrulekey", "ValSkippedRule", param.ProfileKey, param.RuleName);
            // The first column of the first row holds the generated key; an empty result makes
            // Rows[0] throw.
            return Convert.ToInt64(table.Rows[0][0]);
        }

        public ValSkippedRule Find(long param)
        {
            DataTable table = QueryTable("Find", "SELECT * FROM val_skippedrule WHERE skippedrulekey = ?", "ValSkippedRule", param);
            // No matching row gives null.
            return table.Rows.Cast<DataRow>().Select(r => r.ConvertToModel<ValSkippedRule>()).FirstOrDefault();
        }

        public long? Update(ValSkippedRule param)
        {
            // Counts the rows that RETURNING sends back: 1 when the key exists, 0 when it does
            // not. Delete works the same way, and neither returns null.
            return QueryTable("Update", "UPDATE val_skippedrule SET profilekey = ?, rulename = ? WHERE skippedrulekey = ? RETURNING skippedrulekey", "ValSkippedRule",
                param.ProfileKey, param.RuleName, param.SkippedRuleKey).Rows.Count;
        }

        public long? Delete(long param)
        {
            return QueryTable("Delete", "DELETE FROM val_skippedrule WHERE skippedrulekey = ? RETURNING skippedrulekey", "ValSkippedRule", param).Rows.Count;
        }

        public DataSet GetSkippedRules(long profileKey)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(QueryTable("GetSkippedRules", "SELECT * FROM val_skippedrule WHERE profilekey = ? ORDER BY rulename", "ValSkippedRule", profileKey));
            return ds;
        }
    }
}
