/*
 * Fills an attribute-mapping view's attribute list each time the view reports a document type
 * change. Initialize must run first: it stores the view and a name and subscribes to the view's
 * DocumentTypeChanged event. On each event the handler looks up the selected driver's endpoint and
 * volume through the DMS manager, logs in, and reads the volume's attribute names for the selected
 * document type. It then appends the names from the formatted attribute manager picked by the
 * stored name. The service helper comes from an injected factory and is created on first use, then
 * reused.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Attribute;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic.Attributes
{
    public class AttributeMappingPresenter
    {

        #region Fields

        /// <summary>
        /// Filled by the ServiceHelper getter on first access and reused afterwards.
        /// </summary>
        private IServiceHelper _serviceHelper;
        private IAttributeMappingView _view = null;

        /// <summary>
        /// This is for remembring the name argument passed in the initialize method
        /// which is used in getting attributes for the dropdown
        /// </summary>
        private string _name = null;

        /// <summary>
        /// logger
        /// </summary>
        private static readonly ILog Log =
              LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Constructor

        public AttributeMappingPresenter()
        {
        }

        #endregion

        #region DI

        /// <summary>
        /// Dependency Injection for <see cref="IServiceHelper"/>
        /// </summary>
        /// <remarks>For Dependency Injection, the property must not be 'protected'</remarks>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// ServiceHelper which instantiate on demand
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                // The factory is called only while no helper is cached, and if no factory was
                // injected the getter returns null.
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;

            }
        }

        [Dependency]
        public Func<FormattedAttributeManager> CreateFormattedAttributeManager { get; set; }

        #endregion

        #region Public Methods
        /// <summary>
        /// The name may be null; it is kept for the later GetManager call in the event handler.
        /// </summary>
        public void Initialize(IAttributeMappingView view, string name)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }
            _name = name;
            _view = view;
            _view.DocumentTypeChanged += OnDocumentTypeChanged;
        }
        #endregion

        #region Private functions

        private void OnDocumentTypeChanged(object sender, EventArgs e)
        {
            // Starts empty so the view receives an empty array when no volume is selected, the
            // volume is not found, or login fails.
            List<String> newDocumentsList = new List<string>();

            // do operation when selected volume is not empty

            if (!String.IsNullOrEmpty(_view.SelectedVolume))
            {
                try
                {
                    // Get repository

                    IDmsManager dmsManager = ServiceHelper.DmsManager;
                    String driverEndpoint = dmsManager.GetDriverServiceEndpoint(Convert.ToString(_view.SelectedDriver));
                    var volume = dmsManager.GetVolume(driverEndpoint, _view.SelectedVolume);
                    if (volume != null)
                    {
                        // Attributes are read only after login succeeds; a false result leaves the
                        // list empty.
                        if (dmsManager.LoginProcedure(volume, null))
                        {
                            using (var logTimerDmsPublish = LogTimerFactory.DMSTimer(Log, "OnDocumentTypeChanged"))
                            {
                                // The repository is disposed when the block ends, before the view
                                // is updated.
                                using (IDmsMetaRepository meta = ServiceHelper.GetDmsMetaRepository())
                                {

                                    // Custom formatter names are appended after the repository
                                    // names without removing duplicates; for example, repository
                                    // names [A, B] plus formatter names [C] give [A, B, C].
                                    newDocumentsList = meta.VolumeGetAttributeList(volume, _view.SelectedDocumentType).ToList();

                                    // add custom formatters to view

                                    FormattedAttributeManager formattedAttributeManager = CreateFormattedAttributeManager().GetManager(_name);
                                    foreach (String customAttribute in formattedAttributeManager.Names)
                                    {
                                        newDocumentsList.Add(customAttribute);
                                    }
                                }
                            }

                        }
                    }

                }
                catch (Exception ex)

                {
                    // The exception is logged and rethrown, so Attributes on the view keeps its
                    // previous value.
                    Log.Error(nameof(OnDocumentTypeChanged) + " threw exception: ", ex);
                    throw;
                }

            }
            // Replaces the view's whole attribute list with the collected names.
            _view.Attributes = newDocumentsList.ToArray();
        }
        #endregion
    }
}
