/*
 * Pairs a list of DBParameter entries with a table name.
 */
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.WCF.DB.Objects
{
    public class DBParameterObject
    {
        public List<DBParameter> ParameterList { get; set; }
        public String TableName{ get; set; }

        public DBParameterObject() { }

        public DBParameterObject(List<DBParameter> parameterList, String tableName)
        {
            // The list reference is kept as given, so a null list stays null.
            ParameterList = parameterList;
            TableName = tableName;
        }
    }
}
