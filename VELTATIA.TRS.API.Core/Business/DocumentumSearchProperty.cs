/*
 * Builds one condition of a DQL WHERE clause from a user's search input and stores it in Query.
 * CreateDocumentumSearchProperty does the work and must run before Query is read. It gets the
 * attribute name through a DocumentumQuery from the Unity-injected factory and checks the type's
 * metadata to see whether the attribute is repeating. It then normalizes the term for its data
 * type and joins logic, keyword, attribute, operator and term. Repository lookups use a fresh
 * service from the factory passed to the constructor.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Unity;

namespace VELTATIA.TRS.API.Core.Business
{
    public class DocumentumSearchProperty
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private DmsVolume Volume = null;
        private DocumentumAttributeDataType DataType;
        private string Logic;
        private string Repeating;
        private string Attribute;
        private string Oper;
        private string SearchTerm;
        public string Query;

        protected Func<IDmsMetaRepository> GetDmsMetaRepository { get; }

        [Dependency]
        public Func<DocumentumQuery> GetDocumentumQuery { get; set; }

        public DocumentumSearchProperty(Func<IDmsMetaRepository> dmsMetaRepository)
        {
            GetDmsMetaRepository = dmsMetaRepository;
        }
        /// <summary>
        /// The result has the shape "logic [any] attribute oper term". For example, logic "and" on
        /// a repeating STRING attribute "keywords" with oper "like" and term "tax" gives "and any
        /// keywords like '%tax%'". A non-repeating attribute leaves an extra space where "any"
        /// would be. The attribute lookup and normalization run even when the term is empty, but an
        /// empty term then yields an empty Query.
        /// </summary>
        public void CreateDocumentumSearchProperty(DmsVolume vol, string logic, string attribute, string oper, string searchTerm, string docType, DocumentumAttributeDataType dataType)
        {
            Volume = vol;
            DataType = dataType;
            Logic = logic;
            Attribute = GetDocumentumQuery().GetAttribNameFromTextBox(attribute);
            // A repeating attribute holds several values, so the condition uses DQL's ANY to match
            // when any one value satisfies it.
            Repeating = (IsRepeatingAttribute(Volume, Attribute, docType)) ? "any" : string.Empty;
            Oper = oper;
            SearchTerm = NormalizeSearchTerm(this.DataType, this.Oper, searchTerm);

            if (searchTerm != string.Empty)
            {
                // DATETIME terms already come back from NormalizeSearchTerm as date('...') and are
                // inserted as they are. Every other type is quote-escaped and wrapped in quotes
                // here.
                if (DataType == DocumentumAttributeDataType.DATETIME)
                {
                    Query = Logic + " " + Repeating + " " + Attribute + " " + oper + " " + SearchTerm;
                }
                else
                {
                    Query = Logic + " " + Repeating + " " + Attribute + " " + oper + " " + "'" + DocumentumQuery.EscapeQuotes(SearchTerm) + "'";
                }

            }
            else
            {
                Query = string.Empty;
            }
        }

        /// <summary>
        /// Reads every attribute of docType with its repeating flag from dm_type. Returns true only
        /// when attribName's row has attr_repeating equal to 1; r_object_id gets false without a
        /// query. Any failure gives false with nothing logged: a query error, no matching row
        /// (indexing the empty result array throws), or a flag that won't convert to a byte.
        /// </summary>
        public bool IsRepeatingAttribute(DmsVolume vol, string attribName, string docType)
        {
            try
            {
                if (attribName == "r_object_id") return false;

                DataTable repeatingTable = new DataTable();
                using (LogTimerFactory.DMSTimer(Log, "IsRepeatingAttribute"))
                using (IDmsMetaRepository service = GetDmsMetaRepository())
                {
                    string szDql = string.Format("select attr_name, attr_repeating from dm_type where name='{0}'", DocumentumQuery.EscapeQuotes(docType));
                    repeatingTable = service.ExecuteQuery(vol.DmsRepositoryName, vol, szDql);
                }

                // The filter runs against the in-memory table, so the name is quote-escaped for
                // DataTable.Select syntax.
                DataRow[] repeatingResults = repeatingTable.Select(string.Format("attr_name='{0}'", DocumentumQuery.EscapeQuotes(attribName)));
                if (repeatingResults[0] != null && repeatingResults[0]["attr_repeating"] != null)
                {
                    try
                    {
                        return (Convert.ToByte(repeatingResults[0]["attr_repeating"]) == 1) ? true : false;
                    }
                    catch
                    {
                        string errorText = string.Format("There was an error getting the repeating attribute field for attribute {0} in document with objectid {1}.", attribName, docType);
                        return false;
                    }
                }
                else
                {
                    string errorText = string.Format("Unable to get the repeating attribute field for attribute {0} in document with objectid {1}.", attribName, docType);
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
        #region Text Search

        /// <summary>
        /// Rewrites the raw term for its data type. BOOLEAN turns true/t into 1 and false/f into 0,
        /// ignoring case, and leaves other text as typed. STRING and UNKNOWN with LIKE are wrapped
        /// in % for a contains match, e.g. "tax" becomes "%tax%". DATETIME becomes date('term')
        /// with its quotes escaped. Other types pass through unchanged. For every type except
        /// DATETIME, the caller adds the surrounding quotes.
        /// </summary>
        public string NormalizeSearchTerm(DocumentumAttributeDataType dataType, string oper, string searchTerm)
        {
            switch (dataType)
            {

                case DocumentumAttributeDataType.BOOLEAN:
                    {
                        if (searchTerm.ToLower() == "true" || searchTerm.ToLower() == "t")
                        {
                            searchTerm = "1";
                        }
                        else if (searchTerm.ToLower() == "false" || searchTerm.ToLower() == "f")
                        {
                            searchTerm = "0";
                        }
                        break;
                    }
                case DocumentumAttributeDataType.STRING:
                case DocumentumAttributeDataType.UNKNOWN:
                    {
                        if (dataType == DocumentumAttributeDataType.STRING || dataType == DocumentumAttributeDataType.UNKNOWN)
                        {
                            if (oper.ToLower() == "like")
                            {
                                searchTerm = "%" + searchTerm + "%";
                            }
                            else
                            {
                                searchTerm = searchTerm;
                            }
                        }
                        break;
                    }
                case DocumentumAttributeDataType.DATETIME:
                    {
                        string Left = "date(";
                        string Right = ")";
                        searchTerm = Left + "'" + DocumentumQuery.EscapeQuotes(searchTerm) + "'" + Right;
                        break;
                    }
                default:
                    break;
            }

            return searchTerm;
        }
        #endregion
    }
}
