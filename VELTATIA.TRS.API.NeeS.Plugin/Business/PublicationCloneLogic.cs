/*
 * Applies edits from a PublicationModel to an existing stored publication. It loads the
 * publication, resolves the chosen category, product and publication type through
 * PublicationExplorerLogic, and links them into a chain on the publication. It then copies the
 * name, output type and output location and writes the publication back. Collaborators arrive as
 * injected factories and are created on first use by the lazy properties.
 */
using log4net;
using System;
using VELTATIA.TRS.Common.Core.Interface;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Logic;
using Newtonsoft.Json.Linq;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Main.Logic;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public class PublicationCloneLogic : BaseNeeSLogic
    {
        #region Declare

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private PublicationLogic _publicationLogicService;
        private IPublicationExplorerLogic _publicationExplorer;
        private PublicationExplorerLogic _publicationExplorerLogic;

        [Dependency]
        public Func<PublicationLogic> GetPublicationLogicService { get; set; }

        /// <summary>
        /// Creates the service from the injected factory on first read and caches it in the backing
        /// field. While no factory is injected the property returns null, and each later read tries
        /// again.
        /// </summary>
        protected PublicationLogic PublicationLogicService
        {
            get
            {
                if (_publicationLogicService == null && GetPublicationLogicService != null)
                {
                    _publicationLogicService = GetPublicationLogicService();
                }
                return _publicationLogicService;
            }
        }

        [Dependency]
        public Func<IPublicationExplorerLogic> GetPublicationExplorerService { get; set; }

        protected IPublicationExplorerLogic PublicationExplorerService
        {
            get
            {
                if (_publicationExplorer == null && GetPublicationExplorerService != null)
                {
                    _publicationExplorer = GetPublicationExplorerService();
                }
                return _publicationExplorer;
            }
        }


        [Dependency]
        public Func<PublicationExplorerLogic> GetPublicationExplorerLogic { get; set; }

        /// <summary>
        /// Uses the same first-use caching. UpdatePublication resolves category, product and type
        /// through this one instance.
        /// </summary>
        protected PublicationExplorerLogic PublicationExplorerLogicService
        {
            get
            {
                if (_publicationExplorerLogic == null && GetPublicationExplorerLogic != null)
                {
                    _publicationExplorerLogic = GetPublicationExplorerLogic();
                }
                return _publicationExplorerLogic;
            }
        }
        #endregion

        #region Public Function

        /// <summary>
        /// This method used to update a publication
        /// </summary>
        /// <returns>bool</returns>
        public async Task<object> UpdatePublication(PublicationModel newPublicationModel)
        {
            try
            {
                // Invokes the injected factory directly instead of going through the cached
                // PublicationLogicService property, so the factory runs on every update.
                IPublication publication = await GetPublicationLogicService().GetPublication(newPublicationModel.ID, true);

                // Each of the three lookups reloads lists for the logged-in user. The product and
                // type lookups also resolve the category again on their own.
                ICategory category = await this.PublicationExplorerLogicService.GetCategoryObject(newPublicationModel.CategoryID);
                IProduct product = await this.PublicationExplorerLogicService.GetProductObject(newPublicationModel.CategoryID, newPublicationModel.ProductID);
                IPublicationType publicationType = await this.PublicationExplorerLogicService.GetPublicationTypeObject(newPublicationModel.CategoryID, newPublicationModel.ProductID, newPublicationModel.PublicationTypeID);
                // The type must be assigned first because the next two lines reach the product and
                // category through publication.PublicationType. If this line ran later, they would
                // be set on the previously assigned type object.
                publication.PublicationType = publicationType;
                publication.PublicationType.Product = product;
                publication.PublicationType.Product.Category = category;

                publication.PubOptions.OutputType = newPublicationModel.OutputType;
                publication.Name = newPublicationModel.Name;
                publication.OutPutLocation = newPublicationModel.OutputLocation;
                // Only this call persists the changes; everything before it edits the loaded
                // object in memory.
                publication.UpdateDb();

                // Returns a boxed bool, because the method's declared result type is object.
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                // Any failure, including a missing publication or a missing category, product or
                // type, is logged and reported as false rather than rethrown.
                Log.Error("UpdatePublication throws exception", ex);
                return await Task.FromResult(false);
            }
        }

        #endregion
    }
}
