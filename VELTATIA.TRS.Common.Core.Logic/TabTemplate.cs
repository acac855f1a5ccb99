/*
 * Represents a tab template whose size and tab-position count are stored together as a small
 * TabOptions XML string in its data model. Setting Size parses it into Width, Height and Unit, and
 * Options serializes and parses Size and Positions. Initialize, run by the container after
 * injection, seeds Size from the publish helper and writes Options and Type into the data model.
 * The other methods query the template and publication repositories, build objects through the
 * injected factories, and fill them from DataRows with Data2Object. The list loader pairs each
 * template row with its rendition row from the same DataSet.
 */
using System;
using System.Data;
using System.Xml;
using System.Reflection;

//***** Must add Project Reference ***** 
using Unity;

using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Logging;
using VELTATIA.TRS.Common.Logging.Timer;

using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
//***** Must add Project Reference ***** 
using log4net;

namespace VELTATIA.TRS.Common.Core.Logic
{
	/// <summary>
	/// DataRepository class for a Tab-Template
	/// </summary>
    public class TabTemplate : PubTemplate, ITabTemplate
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

        #endregion

        #region Private variables

        /// <summary>
        /// The logger is named after the declaring type.
        /// </summary>
        private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private string _size = "";
        public string Unit { get; private set; } = "";
        /// <summary>
        /// Positions is written into Options and read back from the positions attribute.
        /// </summary>
        public int Positions { get; set; } = 0;
        #endregion

        #region Dependency

        /// <summary>
        /// Create a new TabTemplate object
        /// </summary>
        [Dependency]
        public Func<ITabTemplate> GetTabTemplateService { get; set; }

        /// <summary>
        /// Create a new PublishHelper object
        /// </summary>
        [Dependency]
        public Func<IPublishHelper> GetPublishHelperService { get; set; }

        #endregion 

        #region Constructor(s)

        /// <summary>
        /// Constructor
        /// </summary>
        [InjectionConstructor]
        public TabTemplate() : base() { }

        /// <summary>
        /// Size has to be set before Options is read here, because the Options getter writes Size
        /// into the XML. Type is stored as its numeric value.
        /// </summary>
        [InjectionMethod]
        public void Initialize()
        {
            this.Size = this.GetPublishHelperService().LetterSize;
            this.DataModel.Options = this.Options;
            this.DataModel.Type = (long)this.Type;
        }
        #endregion

        #region Public Properties

        public override TemplateType Type
        {
            get
            {
                return TemplateType.TabTemplate;
            }
        }

        /// <summary>
        /// Tab Size
        /// </summary>
        public string Size
        {
            get
            {
                return this._size;
            }
            set
            {
                // Size must contain at least four space-separated parts, or an index is out of
                // range. For example, "8.5 x 11 in" gives a Width of 8.5, a Height of 11 and a
                // Unit of "in". The second part is ignored.
                ConvertHelper convertHelper = new ConvertHelper();
                this._size = value;
                //size convert.
                string[] strSize = value.Split(' ');
                this.Width = convertHelper.ToDouble(strSize[0]);
                this.Height = convertHelper.ToDouble(strSize[2]);
                this.Unit = strSize[3];
            }
        }

        /// <summary>
        /// Tab height
        /// </summary>
        public double Height { get; private set; }

        /// <summary>
        /// Tab width
        /// </summary>
        public double Width { get; private set; }

        public override string Options
        {
            get
            {
                // For example, a Size of "8.5 x 11 in" with Positions of 5 gives <TabOptions
                // size="8.5 x 11 in" positions="5" />.
                return string.Format("<TabOptions size=\"{0}\" positions=\"{1}\" />", this.Size, this.Positions);
            }
            set
            {
                // An empty string leaves Size and Positions unchanged. Any other value must be XML
                // containing a TabOptions element that has both the size and positions attributes.
                if (value != string.Empty)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(value);
                    XmlNode node = doc.SelectSingleNode("//TabOptions");
                    this.Size = node.Attributes["size"].Value;
                    this.Positions = Convert.ToInt32(node.Attributes["positions"].Value);
                }
            }
        }

        #endregion

        #region APIs

        /// <summary>
        /// The query uses this template's own ID. Each result row becomes one publication object
        /// from the factory.
        /// </summary>
        public System.Collections.CollectionBase AllPublicationsUsingThisTab()
        {
            //Set pub relation IDs
            DataSet objDataSet = this.DBPublicationRepository.GetAllPublicationsUsingTabTemplate(this.ID);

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

        /// <summary>
        /// Get All Publication Using the tab
        /// </summary>
        /// <param name="tabId">The tab to be searched</param> 
        /// <returns>CollectionBase contains publications </returns>
        public System.Collections.CollectionBase AllPublicationsUsingTab(long tabId)
        {
            //Set pub relation IDs
            DataSet objDataSet = this.DBPublicationRepository.GetAllPublicationsUsingTabTemplate(tabId);

            // Works the same way as AllPublicationsUsingThisTab, but for any tab ID passed in.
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

		/// <summary>
		/// Load All TabTemplates
		/// </summary>
		/// <returns>CollectionBase contains TabTemplates</returns>
		public System.Collections.CollectionBase GetTabTemplateList()
		{
            // The DataSet holds template rows in table 0 and renditions in "velvovo_dmsrendition".
            // With no template rows, the empty collection is returned.
            TabTemplateCollection tabTemplates = new TabTemplateCollection();

            //Pub-TabTemplate retrieved from Database combiled with DmsRendition object
            DataSet tabtemplateDataSet = this.DBPubTemplateRepository.GetRelatedDmsRenditionsOfTemplatesByTemplateType((long)TemplateType.TabTemplate);

			//Build TabTemplate Collection
			
			if (tabtemplateDataSet.Tables[0].Rows.Count == 0)
			{
				return tabTemplates;// return empty
			}
			else
			{
				// Each template row must have a matching row in the rendition table. The Select
				// result is indexed at [0], so a missing match throws.
				foreach (DataRow objectParentRow in tabtemplateDataSet.Tables[0].Rows)
				{
					//Create a new Tab-Template object
					ITabTemplate tempTabTemplate = this.GetTabTemplateService();
					tempTabTemplate.Data2Object(objectParentRow);

					//Create a new Dms-Rendition object
					string dmsrenditionkey = Convert.ToString(objectParentRow["DmsRenditionKey"]);
					IDmsRendition tempdmsrendition = this.GetDmsRendition().CreateDmsRendition();
					// The key is placed unquoted in the filter expression, so it has to be a
					// numeric value.
					DataRow objectChildRow = tabtemplateDataSet.Tables["velvovo_dmsrendition"].Select("DmsRenditionKey=" + dmsrenditionkey)[0];
					tempdmsrendition.Data2Object(objectChildRow);

					//Bind Dms-Rendition Object with Tab-Template Object
					tempTabTemplate.Document = tempdmsrendition;
					tabTemplates.Add(tempTabTemplate);
				}

                return tabTemplates;
			}
		}

		/// <summary>
		/// Get tab template By key
		/// </summary>
		/// <param name="key">TabTemplate key</param>
		/// <returns>TabTemplate Object</returns>
		public ITabTemplate GetTabTemplateByKey(long key)
		{
            DataSet objDataSet = this.DBPubTemplateRepository.GetTemplateByIds(new long[] { key });

			// Only the first row is used when the key matches, and null is returned when it
			// matches nothing.
			if (objDataSet.Tables[0].Rows.Count == 0)
				return null;

			DataRow objectRow = objDataSet.Tables[0].Rows[0];

			ITabTemplate tempTabTemplate = this.GetTabTemplateService();
			tempTabTemplate.Data2Object(objectRow);

			return tempTabTemplate;
		}

		/// <summary>
		/// Delete TabTemplate
		/// </summary>
		/// <param name="key">TabTemplate key</param>
		/// <returns>delete status（true Or false）</returns>
		public bool DeleteTabTemplate(long key)
		{
			//Get tab template by key
			ITabTemplate tabTemplate = this.GetTabTemplateByKey(key);

			// A key with no template returns false, and nothing is deleted.
			if (tabTemplate == null)
			{
				return false;
			}

			tabTemplate.DeleteDb();

			return true;
		}

        /// <summary>
        /// Finds the template by a linear scan of the full list. If no ID equals key, the fresh
        /// instance from the factory is the one renamed, rebound and updated instead.
        /// </summary>
        ITabTemplate ITabTemplate.EditTabTemplate(long key, DmsContent sourceContent)
        {


            ITabTemplate updateTabTemplate = GetTabTemplateService();
            TabTemplateCollection tabTemplateCollection = (TabTemplateCollection)updateTabTemplate.GetTabTemplateList();
            for (int i = 0; i < tabTemplateCollection.Count; i++)
            {
                if (tabTemplateCollection[i].ID == key)
                {
                    updateTabTemplate = tabTemplateCollection[i];
                    break;
                }
            }

            // The name comes from the content's DmsFile, cast to DmsObjectInfo; that cast throws
            // for any other type.
            IDmsRendition dmsrendition = this.GetDmsRendition().GetByDmsContent(sourceContent);

            updateTabTemplate.Name = ((DmsObjectInfo)sourceContent.DmsFile).Name;
            updateTabTemplate.Document = dmsrendition;
            updateTabTemplate.UpdateDb();
            return updateTabTemplate;
        }

		#endregion
    }
}
