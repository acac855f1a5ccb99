/*
 * Loads dossier search criteria from an XML file once, through a single lazily created instance.
 * The private constructor reads the file at TemplatePath.DossierCriteriaPath. For each "table"
 * element it builds one TableInfo from that element's attributes, then one DossierSearchCriteria
 * for each nested "criteria" element, pairing that TableInfo with a column name and display text.
 * A missing file, an unreadable file or a parse failure is logged, and the list is left empty or
 * partly filled instead of an exception being thrown.
 */
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using VELTATIA.TRS.Viewer.Configuration;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VELTATIA.TRS.Viewer.Dossier.Logic
{
    public class DossierCriteriaConfiguration
    {
        private static ILog _log = LogManager.GetLogger(typeof(DossierCriteriaConfiguration));
        /// <summary>
        /// DossierSearchCriteriaList returns this same list object, so every caller shares it and
        /// can change it.
        /// </summary>
        private List<DossierSearchCriteria> _dossierSearchNameList = new List<DossierSearchCriteria>();

        private const string TABLE = "table";
        private const string NAME = "name";
        private const string ALIAS = "alias";
        private const string JOIN = "join";
        private const string JOIN_TABLE = "join-table";
        private const string JOIN_CONDITION = "join-condition";
        private const string CRITERIA = "criteria";
        private const string COLUMN_NAME = "column-name";
        /// <summary>
        /// Lazy&lt;T&gt; built from a factory alone is thread-safe by default, so the constructor
        /// and file load run at most once, even when several threads first read Instance at the
        /// same time.
        /// </summary>
        private static readonly Lazy<DossierCriteriaConfiguration> _lazy = new Lazy<DossierCriteriaConfiguration>(() => new DossierCriteriaConfiguration());
        private static object _object = new object();

        public static DossierCriteriaConfiguration Instance
        {
            get
            {
               return _lazy.Value;
            }
        }
        public List<DossierSearchCriteria> DossierSearchCriteriaList
        {
            get
            {
                return _dossierSearchNameList;
            }
        }

        private DossierCriteriaConfiguration()
        {
            InitializeConfiguration();
        }

        private void InitializeConfiguration()
        {
            // When called from the constructor the list is still empty, so the load always runs
            // once.
            if (_dossierSearchNameList.Count == 0)
            {
                XDocument xDoc = GetXDocument(TemplatePath.DossierCriteriaPath);
                if (xDoc != null)
                {
                    LoadDossierSearchCriteria(xDoc);
                }
            }
        }

        private void LoadDossierSearchCriteria(XDocument xDoc)
        {
            try
            {
                if (xDoc != null)
                {
                    // Descendants matches "table" elements at any depth, not only direct children
                    // of the root.
                    IEnumerable<XElement> tableElement = xDoc.Descendants(TABLE);
                    foreach (XElement element in tableElement)
                    {
                        // If an exception is thrown part way through, the tables already added
                        // stay in the list.
                        _dossierSearchNameList.AddRange(GetDossierSearchCriteria(element));
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Faild to load Dossier Criteria from configuration", ex);
            }
        }

        private TableInfo GetTableInfo(XElement elementTable)
        {
            TableInfo tableInfo = new TableInfo()
            {
                Alias = GetAtributeValue(elementTable, ALIAS),
                Name = GetAtributeValue(elementTable, NAME),
                JoinedOperator = GetAtributeValue(elementTable, JOIN),
                JoinedTable = GetAtributeValue(elementTable, JOIN_TABLE),
                JoinedCondition = GetAtributeValue(elementTable, JOIN_CONDITION)
            };

            return tableInfo;
        }

        private IList<DossierSearchCriteria> GetDossierSearchCriteria(XElement elementTable)
        {
            List<DossierSearchCriteria> searchCriterias = new List<DossierSearchCriteria>();
            // The same TableInfo object is referenced by every criterion taken from this table.
            TableInfo tableInfo = GetTableInfo(elementTable);
            // Criteria are matched at any depth below the table, so a table nested inside another
            // also has its criteria collected under the outer table.
            IEnumerable<XElement> criteriasElement = elementTable.Descendants(CRITERIA);
            foreach (XElement element in criteriasElement)
            {
                DossierSearchCriteria searchCriteria = new DossierSearchCriteria()
                {
                    Table = tableInfo,
                    Criteria = GetCriteria(element)
                };

                searchCriterias.Add(searchCriteria);
            }

            return searchCriterias;
        }

        private Criteria GetCriteria(XElement elementCriteria)
        {
            // The column name is trimmed but DisplayName is the element's text as written, so
            // <criteria column-name=" ID ">Dossier Id</criteria> gives ColumnName "ID" and
            // DisplayName "Dossier Id".
            Criteria cr = new Criteria()
            {
                ColumnName = GetAtributeValue(elementCriteria, COLUMN_NAME),
                DisplayName = elementCriteria.Value
            };

            return cr;
        }

        private XDocument GetXDocument(string path)
        {
            XDocument xDoc = null;
            try
            {
                // A path that does not exist returns null without any log entry, so the instance
                // ends up with an empty list.
                if (File.Exists(path))
                {
                    xDoc = XDocument.Load(path);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to load Dossier Search Criteria configuration", ex);
            }

            return xDoc;
        }

        private string GetAtributeValue(XElement xElement, string attribute)
        {
            XAttribute xAttribute = xElement.Attribute(attribute);
            // A missing attribute yields an empty string rather than null; for example, a table
            // with no join has JoinedTable "".
            return xAttribute != null ? xAttribute.Value.Trim() : string.Empty;
        }
    }
}
