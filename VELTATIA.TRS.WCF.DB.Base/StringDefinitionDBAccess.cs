using System;
using System.Data.OleDb;
using System.Dynamic;

using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public class StringDefinitionDBAccess : DBAccess, IStringDefinitionDBAccess
    {
        public override String Name { get { return "STRINGDEFINITION"; } }
    }
}
