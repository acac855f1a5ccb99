/*
 * Represents a table-of-contents table template and loads, creates, edits and deletes such
 * templates through the template repository. It also lists the publications that use a template,
 * through the publication and TOC repositories. Repositories and new objects come from injected
 * factory properties, so instances are meant to be built by the container. The list loader pairs
 * each template row with its rendition row from the same DataSet. Lookup by keys returns templates
 * without renditions. Deleting either removes the database record or, for a template still used by
 * an existing publication, calls Remove.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Collections;
using System.Collections.Generic;
//***** Must add Project Reference ***** 
using Unity;

using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Utility.Helper;

using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

using VELTATIA.TRS.Common.Logging;
using VELTATIA.TRS.Common.Logging.Timer;
//***** Must add Project Reference ***** 

using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Data.Logic;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// DataRepository for Pub-Template
    /// </summary>
    public class TableTemplate : PubTemplate,ITableTemplate
    {
        /// <summary>
        /// Cache for the publication repository. It is filled on first use by the property below.
        /// </summary>
        private IDBPublicationRepository _dbPublicationRepository = null;
        #region Public Properties

       
        [Dependency]
        public Func<IDBPublicationRepository> GetDBPublicationRepository { get; set; }

        /// <summary>
        /// The first read calls the injected factory and keeps the result. If no factory was
        /// injected, this returns null.
        /// </summary>
        protected IDBPublicationRepository DBPublicationRepository
        {
            get
            {
                if (_dbPublicationRepository == null && GetDBPublicationRepository != null)
                {
                    _dbPublicationRepository = GetDBPublicationRepository();
                }
                return _dbPublicationRepository;
            }
        }

        [Dependency]
        public Func<IDBTocRepository> GetDBTocRepository { get; set; }

        /// <summary>The table of contents repository, from the injected factory.</summary>
        protected IDBTocRepository DBTocRepository
        {
            // Unlike DBPublicationRepository, this calls the factory on every access and does not
            // cache, so the factory must be injected before first use.
            get { return GetDBTocRepository(); }
        }

        #endregion

        #region Constructor(s)

        public TableTemplate()
            : base()
        {
            // The numeric template type is stored in the data model right away, so a new instance
            // carries its type before any save.
            this.DataModel.Type = (long)this.Type;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Create a new TableTeplate object
        /// </summary>
        [Dependency]
        public Func<ITableTemplate> GetTableTemplateService { get; set; }

        public override TemplateType Type
        {
            get
            {
                // Every read of Type also writes the type into the data model, which keeps the
                // stored value in step with the class.
                this.DataModel.Type = Convert.ToInt64(TemplateType.TableTemplate);
                return TemplateType.TableTemplate;
            }
        }

        #endregion

        #region APIs
        /// <summary>
        /// Load All TableTemplates
        /// </summary>
        /// <returns>CollectionBase contains TableTemplates</returns>
        public System.Collections.CollectionBase GetTableTemplateList()
        {
            //Pub-TableTemplate retrieved from Database combiled with DmsRendition object
            DataSet tabletemplateDataSet = this.DBPubTemplateRepository.GetRelatedDmsRenditionsOfTemplatesByTemplateType((long)TemplateType.TableTemplate);

            //Build TableTemplate Collection
            TableTemplateCollection tableTemplates = new TableTemplateCollection();
            // The DataSet holds template rows in table 0 and their renditions in
            // "velvovo_dmsrendition". With no template rows, an empty collection is returned.
            if (tabletemplateDataSet.Tables[0].Rows.Count == 0)
            {
                return tableTemplates;// return empty
            }
            else
            {
                foreach (DataRow objectParentRow in tabletemplateDataSet.Tables[0].Rows)
                {
                    //Create a new Table-Template object
                    ITableTemplate tempTableTemplate = GetTableTemplateService();
                    tempTableTemplate.Data2Object(objectParentRow);

                    //Create a new Dms-Rendition object
                    string dmsrenditionkey = Convert.ToString(objectParentRow["DmsRenditionKey"]);
                    // The rendition is obtained directly from GetDmsRendition, and each loop pass
                    // fills that object from the matching row.
                    IDmsRendition tempdmsrendition = this.GetDmsRendition();
                    // Each template row must have a matching rendition row. The Select result is
                    // indexed at [0], so a missing match throws; the key goes into the filter
                    // unquoted.
                    DataRow objectChildRow = tabletemplateDataSet.Tables["velvovo_dmsrendition"].Select("DmsRenditionKey=" + dmsrenditionkey)[0];
                    tempdmsrendition.Data2Object(objectChildRow);

                    // Bind Dms-Rendition Object with Table-Template Object
                    tempTableTemplate.Document = tempdmsrendition;
                    tableTemplates.Add(tempTableTemplate);
                }

                return tableTemplates;
            }
        }

        /// <summary>
        /// The publications are looked up by TOC template usage for this template's ID. Each result
        /// row fills one publication object from the factory.
        /// </summary>
        public System.Collections.CollectionBase AllPublicationsUsingThisTable()
        {
            //Set pub relation IDs
            DataSet objDataSet = this.DBPublicationRepository.GetAllPublicationsUsingTocTemplate(this.ID);

            PublicationCollection publications = new PublicationCollection();

            //Build Publication Collection
            foreach (DataRow objectRow in objDataSet.Tables[0].Rows)
            {
                IPublication tempObj = this.GetPublicationService();
                tempObj.Data2Object(objectRow);
                publications.Add(tempObj);
            }
            return publications;
        }


        public override string ToString()
        {
            // Returns the template name, so list displays show the name.
            return this.Name;
        }

        /// <summary>
        /// Get table template By keys
        /// </summary>
        /// <param name="keys">TableTemplate keys</param>
        /// <returns>CollectionBase contains TableTemplates</returns>
        public System.Collections.CollectionBase GetTableTemplateBykeys(long[] keys)
        {
            DataSet objDataSet = this.DBPubTemplateRepository.GetTemplateByIds(keys);

            //Build TableTemplate Collection
            TableTemplateCollection tableTemplates = new TableTemplateCollection();
            // Templates built here are filled only from their template rows, and Document is not
            // bound. An empty or non-matching key array gives an empty collection.
            if (objDataSet.Tables[0].Rows.Count == 0)
            {
                return tableTemplates;// return empty
            }
            else
            {
                foreach (DataRow objectRow in objDataSet.Tables[0].Rows)
                {
                    //Create a new Table-Template object
                    ITableTemplate tempTableTemplate = GetTableTemplateService();
                    tempTableTemplate.Data2Object(objectRow);
                    tableTemplates.Add(tempTableTemplate);
                }

                return tableTemplates;
            }
        }

        /// <summary>
        /// Create Table-Template object
        /// </summary>
        /// <param name="sourceContent">the specified Dms-Content</param>
        /// <returns>new Table-Template object</returns>
        public ITableTemplate CreateTableTemplate(DmsContent sourceContent)
        {
            // The rendition is resolved from the source content first, so the new template is
            // inserted with its Document already bound. The name comes from the DmsFile cast to
            // DmsObjectInfo.
            IDmsRendition dmsrendition = this.GetDmsRendition().GetByDmsContent(sourceContent);
            ITableTemplate tempTableTemplate = this.GetTableTemplateService();
            tempTableTemplate.Name = ((DmsObjectInfo)sourceContent.DmsFile).Name;
            tempTableTemplate.Document = dmsrendition;

            tempTableTemplate.InsertDb();
            return tempTableTemplate;
        }

        /// <summary>
        /// Delete TableTemplate
        /// </summary>
        /// <param name="key">TableTemplate key</param>
        /// <param name="existTable">whether the Table-Template exist in editing old publication</param>
        /// <returns>delete status（true Or false）</returns>
        public bool DeleteTableTemplate(long key, bool existTable)
        {
            //Get table template by key
            long[] keys = new long[] { key };
            // existTable selects the kind of delete. False deletes the database record through
            // DeleteDb, while true calls Remove, which goes through the repository's Remove with
            // the template key.
            TableTemplateCollection coll = this.GetTableTemplateBykeys(keys) as TableTemplateCollection;
            foreach (ITableTemplate tableTemplate in coll)
            {
                if (!existTable)
                {
                    //if new publication deleteDB
                    tableTemplate.DeleteDb();
                }
                else
                {
                    //if old publication don't deleteDB
                    tableTemplate.Remove();
                }
            }

            // Returns true whether or not any template matched the key.
            return true;
        }

        public System.Collections.CollectionBase GetAllPublicationsUsingTOCTableTmp(long tableId)
        {
            // The ID is narrowed to int for this repository call.
            DataSet objDataSet = this.DBTocRepository.GetReferencingPublicationsOnTOCTemplateKey((int)tableId);

            PublicationCollection publications = new PublicationCollection();

            // The results are read from the "ipub_toc_pub_reference" table. Each publication
            // object gets only its Name; rows with a null publication name are skipped.
            if (objDataSet.Tables["ipub_toc_pub_reference"].Rows.Count > 0)
            {
                foreach (DataRow objectRow in objDataSet.Tables["ipub_toc_pub_reference"].Rows)
                {
                    if (objectRow["publicationname"] != DBNull.Value)
                    {
                        IPublication tempObj = this.GetPublicationService();
                        tempObj.Name = Convert.ToString(objectRow["publicationname"]);
                        publications.Add(tempObj);
                    }
                }
            }
            return publications;
        }

        /// <summary>
        /// 从编辑中删除TOCTemplate
        /// </summary>
        public void Remove()
        {
            // The template key is taken from the data model and passed to the repository.
            DBPubTemplateRepository.Remove(this.DataModel.TemplateKey);
        }

        #endregion

        /// <summary>
        /// Finds the template by a linear scan of the full list. If no ID equals key, the fresh
        /// factory instance is the one renamed, rebound and updated instead.
        /// </summary>
        ITableTemplate ITableTemplate.EditTable(long key, DmsContent sourceContent)
        {
            ITableTemplate updateTableTemplate = GetTableTemplateService();
            TableTemplateCollection tableTemplateCollection = (TableTemplateCollection)updateTableTemplate.GetTableTemplateList();
            for (int i = 0; i < tableTemplateCollection.Count; i++)
            {
                if (tableTemplateCollection[i].ID == key)
                {
                    updateTableTemplate = tableTemplateCollection[i];
                    break;
                }
            }
            
            IDmsRendition dmsrendition = this.GetDmsRendition().GetByDmsContent(sourceContent);

            // The name comes from the DmsFile cast to DmsObjectInfo, and the rendition is resolved
            // from the same content before UpdateDb saves both.
            updateTableTemplate.Name = ((DmsObjectInfo)sourceContent.DmsFile).Name;
            updateTableTemplate.Document = dmsrendition;
            updateTableTemplate.UpdateDb();
            return updateTableTemplate;
        }
    }
}
