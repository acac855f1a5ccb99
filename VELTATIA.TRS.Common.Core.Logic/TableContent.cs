/*
 * Wraps one table-content record (IpubToccontent) and keeps the linked table, PDF and Word
 * renditions and match rules as objects while mirroring their keys into the data model. The Table,
 * PdfDocument and WordDocument setters copy the linked object's key into DataModel at once.
 * SetDataModel copies the IDs again before InsertDb and UpdateDb pass the model to a repository
 * built lazily from the injected factory. Data2Object builds a new model from a DataRow, replaces
 * DataModel and rebuilds the match rules from the stored XML. Clone gets a fresh instance from the
 * injected service factory and copies bookmark levels, go-to level and a cloned rule set.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections;
using System.Data;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class TableContent : NameObject, ITableContent
    {
        #region Fields
        private IDmsRendition _pdfDocument;
        private IDmsRendition _wordDocument;
        private ITable _table;
        /// <summary>
        /// Rules owned by this entry; when null or empty, the MatchRules getter returns the table's
        /// rules instead.
        /// </summary>
        private CollectionBase _matchRules;
        private IDBTocContentRepository _dbTocContentRepository;

        #endregion

        #region C'tor
        public TableContent()
        {
            // ReferenceObjectKey -1 is the same marker Data2Object stores when the column is
            // DBNull; Gotolevel starts at 0 and Matchrules as an empty string.
            DataModel = new IpubToccontent
            {
                ReferenceObjectKey = -1,
                Gotolevel = 0,
                Matchrules = string.Empty
            };
        }
        #endregion

        #region Properties
        /// <summary>
        /// Dependency injection
        /// </summary>
        [Dependency]
        public Func<IDBTocContentRepository> GetDBTocContentRepository { get; set; }

        /// <summary>
        /// Contains _dbTocContentRepository and create the instance only if this instance is not initialized
        /// </summary>
        protected IDBTocContentRepository DBTocContentRepository
        {
            get
            {
                // The factory is called once and the result is cached; without an injected factory
                // the property stays null.
                if (_dbTocContentRepository == null && GetDBTocContentRepository != null)
                {
                    _dbTocContentRepository = GetDBTocContentRepository();
                }

                return _dbTocContentRepository;
            }
        }

        /// <summary>
        /// Dependency injection
        /// </summary>
        [Dependency]
        public Func<ITableContent> GetTableContentService { get; set; }

        public override long ID
        {
            get
            {
                // ID is the TocContentKey, which InsertDb overwrites with the key returned by the
                // repository.
                return DataModel.TocContentKey;
            }
            set
            {
                DataModel.TocContentKey = value;
            }
        }

        public IDmsRendition PdfDocument
        {
            get
            {
                return _pdfDocument;
            }
            set
            {
                _pdfDocument = value;
                // Keeps TocPdfObjectKey in step with the object; assigning null also clears the
                // key.
                if (value != null)
                    DataModel.TocPdfObjectKey = value.DataModel.DmsRenditionKey;
                else
                    DataModel.TocPdfObjectKey = null;
            }
        }

        public IDmsRendition WordDocument
        {
            get
            {
                return _wordDocument;
            }
            set
            {
                _wordDocument = value;

                if (value != null)
                    DataModel.TocWordObjectKey = value.DataModel.DmsRenditionKey;
                else
                    DataModel.TocWordObjectKey = null;
            }
        }

        public ITable Table
        {
            get
            {
                return _table;
            }
            set
            {
                _table = value;

                if (value != null)
                    DataModel.TocKey = value.DataModel.TocKey;
                else
                    DataModel.TocKey = null;
            }
        }

        public string BookmarkLevels
        {
            get
            {
                // The default is only applied when a table is set and no value is stored; the
                // getter writes "all" into DataModel, so reading it changes the model. A table
                // with TableContentType NONE and a type other than PRINT_TOC keeps the empty
                // value.
                if (Table != null && DataModel.BookmarkLevels.IsNullOrEmpty(true))
                {
                    // load default value relating on table content type!
                    if (Table.TableContentType != TableContentType.NONE || Table.TableType == TableType.PRINT_TOC)
                    {
                        DataModel.BookmarkLevels = "all";
                    }
                }

                return DataModel.BookmarkLevels;
            }
            set
            {
                DataModel.BookmarkLevels = value;
            }
        }

        public long ReferenceObjectKey
        {
            get
            {
                // Convert.ToInt64 turns a null key into 0.
                return Convert.ToInt64(DataModel.ReferenceObjectKey);
            }
            set
            {
                DataModel.ReferenceObjectKey = value;
            }
        }

        public object ReferenceObject
        {
            get
            {
                // Needs Table to be set; dictionary TOCs have no reference object, other types
                // look the key up in the publication's node tree, e.g. the default -1.
                switch (Table.TableType)
                {
                    case TableType.DICTIONARY_TOC:
                        return null;

                    default:
                        return Table.Publication.RootNode.GetNodeByID(ReferenceObjectKey);
                }
            }
        }

        public CollectionBase MatchRules
        {
            get
            {
                // An empty own collection counts as unset, so the table's rules are returned.
                if (_matchRules != null && _matchRules.Count > 0)
                {
                    return _matchRules;
                }
                else
                {
                    // Definitely fall back to table, because we cannot use the reference of the persistence 
                    return Table.MatchRules;
                }
            }
            set
            {
                _matchRules = value;
                // Non-null rules are stored as their XML string; null stores an empty string.
                if (value != null)
                    DataModel.Matchrules = (value as TableMatchRules).GetXmlString();
                else
                    DataModel.Matchrules = string.Empty;
            }
        }
        public int GoToLevel
        {
            get
            {
                // A null Gotolevel reads as 0.
                return Convert.ToInt32(DataModel.Gotolevel);
            }
            set
            {
                DataModel.Gotolevel = value;
            }
        }
        #endregion
        #region Methods
        public object Clone()
        {
            // Only bookmark levels, go-to level and match rules are copied; ID, table, documents
            // and reference key stay at the new instance's values.
            var tablecontent = GetTableContentService();
            tablecontent.BookmarkLevels = BookmarkLevels;
            tablecontent.GoToLevel = GoToLevel;

            // Through the getter's fallback these may be the table's rules, so the clone gets its
            // own copy of them.
            if (MatchRules != null && MatchRules.Count > 0)
            {
                if (MatchRules is TableMatchRules tablematchrules)
                    tablecontent.MatchRules = (tablematchrules.Clone() as TableMatchRules);
            }

            return tablecontent;
        }

        #endregion

        #region IDBObject Members
        public IpubToccontent DataModel { get; set; }

        public void InsertDb()
        {
            SetDataModel();
            // SetDataModel runs first so keys and rule XML are current; the repository's result
            // becomes the new ID.
            DataModel.TocContentKey = Convert.ToInt64(DBTocContentRepository.AddNew(DataModel));
        }
        public void DeleteDb()
        {
            // Deletes by the current key alone, without refreshing the model.
            DBTocContentRepository.Delete(DataModel.TocContentKey);
        }
        public void UpdateDb()
        {
            SetDataModel();
            DBTocContentRepository.Update(DataModel);
        }
        #endregion

        #region IDBRecord Members
        public IpubToccontent Data2Object(DataRow row)
        {
            // A DBNull GoToLevel becomes -1 here, unlike the constructor's 0; MatchRules may come
            // back null.
            var dBTocContent = new IpubToccontent
            {
                TocContentKey = long.Parse(row["TOCContentKey"].ToString()),
                Gotolevel = row["GoToLevel"] != DBNull.Value ? int.Parse(row["GoToLevel"].ToString()) : -1,
                Matchrules = row.Field<string>("MatchRules")
            };
            // Missing foreign keys stay null rather than 0.
            dBTocContent.TocKey = row["TOCKey"] != DBNull.Value ? long.Parse(row["TOCKey"].ToString()) : (long?)null;
            dBTocContent.TocPdfObjectKey = row["TOCPdfObjectKey"] != DBNull.Value ? long.Parse(row["TOCPdfObjectKey"].ToString()) : (long?)null;
            dBTocContent.TocWordObjectKey = row["TOCWordObjectKey"] != DBNull.Value ? long.Parse(row["TOCWordObjectKey"].ToString()) : (long?)null;

            if (row["BookmarkLevels"] != DBNull.Value)
                dBTocContent.BookmarkLevels = row.Field<string>("BookmarkLevels");
            // A DBNull reference key becomes the -1 marker; otherwise the value is parsed.
            if (row["ReferenceObjectKey"] == DBNull.Value)
                dBTocContent.ReferenceObjectKey = -1;
            else
                dBTocContent.ReferenceObjectKey = row["ReferenceObjectKey"] != DBNull.Value ? long.Parse(row["ReferenceObjectKey"].ToString()) : (long?)null;
            // Rules are rebuilt from the stored XML so a later save writes the same rules back;
            // table and rendition objects are not loaded, only their keys.
            _matchRules = new TableMatchRules(dBTocContent.Matchrules);

            // The new model replaces this instance's model as well as being returned.
            DataModel = dBTocContent;
            return dBTocContent;
        }

        /// <summary>
        /// Set individual values from non-datamodel fields of table into datamodel
        /// </summary>
        void SetDataModel()
        {
            // Only rules owned by this entry are written; rules taken from the table by fallback
            // are not.
            if (_matchRules != null)
                DataModel.Matchrules = (_matchRules as TableMatchRules).GetXmlString();

            // Reading through the getter applies the "all" default before saving.
            DataModel.BookmarkLevels = BookmarkLevels;

            // fill id fields
            if (Table != null)
                DataModel.TocKey = Table.ID;
            // The linked objects' IDs override the keys copied by the setters, picking up IDs
            // assigned after linking.
            if (PdfDocument != null)
                DataModel.TocPdfObjectKey = PdfDocument.ID;
            if (WordDocument != null)
                DataModel.TocWordObjectKey = WordDocument.ID;
        }

        #endregion

    }
}
