/*
 * Keeps six collaborators for the import welcome panel, each behind a property with a private
 * cache field and a factory delegate that Unity injects. Unity builds the object through the empty
 * constructor and then sets the factory properties, so no collaborator exists until its property
 * is first read. The class does no work of its own; callers use the collaborators through the
 * properties.
 */
using log4net;
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Main.Interface;
using Unity;
using VELTATIA.TRS.Common.Win.IO;

namespace VELTATIA.TRS.Pub.Main.Logic
{
    /// <summary>
    /// Gives the import welcome panel access to services, granted publications, string format
    /// validation, product, publication type and category logic.
    /// </summary>
    public class ImportWelcomePanelLogic : IImportWelcomePanelLogic
    {


        /// <summary>
        /// Stays null until ServiceHelperLogic is read with a factory present; only that getter
        /// writes it.
        /// </summary>
        private IServiceHelper _serviceHelperLogic;
        /// <summary>
        /// Replacing this factory after a non-null instance is cached has no effect, because the
        /// getter returns the cached instance from then on.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Each property here resolves its injected factory on first read and caches the result. It
        /// returns null while the factory is not injected, and later reads reuse the same instance.
        /// </summary>
        public IServiceHelper ServiceHelperLogic
        {
            get
            {
                // If the factory returns null, the field stays null and the next read calls the
                // factory again. Only a non-null result stops further calls.
                if ((_serviceHelperLogic == null) && (GetServiceHelper != null))
                {
                    _serviceHelperLogic = GetServiceHelper();
                }
                return _serviceHelperLogic;
            }
        }
        /// <summary>
        /// Filled only by the GrantedPublications getter on its first read that gets a non-null
        /// result.
        /// </summary>
        private IGrantedPublications _grantedPublications;
        [Dependency]
        public Func<IGrantedPublications> GetGrantedPublications { get; set; }

        public IGrantedPublications GrantedPublications
        {
            get
            {
                if ((_grantedPublications == null) && (GetGrantedPublications != null))
                {
                    _grantedPublications = GetGrantedPublications();
                }
                return _grantedPublications;
            }
        }
        private IStringFormatValidator _stringFormatValidator;

        [Dependency]
        public Func<IStringFormatValidator> GetStringFormatValidator { get; set; }

        public IStringFormatValidator StringFormatValidatorLogic
        {
            get
            {
                if ((_stringFormatValidator == null) && (GetStringFormatValidator != null))
                {
                    _stringFormatValidator = GetStringFormatValidator();
                }
                return _stringFormatValidator;
            }
        }
        private IProduct _product;

        /// <summary>
        /// Named Create rather than Get, but ProductLogic calls it in the same way as the other
        /// factories.
        /// </summary>
        [Dependency]
        public Func<IProduct> CreateProduct { get; set; }

        public IProduct ProductLogic
        {
            get
            {
                if (_product == null && CreateProduct != null)
                {
                    _product = CreateProduct();
                }
                return _product;
            }
        }
        private IPublicationType _publicationType;

        [Dependency]
        public Func<IPublicationType> CreatePublicationType { get; set; }

        public IPublicationType PublicationTypeLogic
        {
            get
            {
                if (_publicationType == null && CreatePublicationType != null)
                {
                    _publicationType = CreatePublicationType();
                }
                return _publicationType;
            }
        }

        /// <summary>
        /// Like the other caches, this field is shared by every read of CategoryLogic on this
        /// instance, so all callers get the same category object.
        /// </summary>
        private ICategory _category;

        [Dependency]
        public Func<ICategory> CreateCategory { get; set; }

        public ICategory CategoryLogic
        {
            get
            {
                if (_category == null && CreateCategory != null)
                {
                    // A factory that throws passes the exception to the caller and leaves the
                    // cache empty, so the next read tries again.
                    _category = CreateCategory();
                }
                return _category;
            }
        }

        /// <summary>
        /// Marks this constructor for Unity, which then fills the [Dependency] factory properties
        /// after construction.
        /// </summary>
        [InjectionConstructor]
        public ImportWelcomePanelLogic()
        {
        }
    }

}
