/*
 * Loads a map from audit-trail action names to description formats once per process and answers
 * lookups against it. The first read of Instance builds the single object, whose constructor reads
 * every "description" element of the XML file at
 * TemplatePath.AuditTrailDescriptionFormatConfigPath. Each element's name attribute becomes the
 * key and its value attribute the stored text. A failed load is only logged, leaving the map empty
 * or partly filled, so lookups for the missing entries return string.Empty.
 */
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace VELTATIA.TRS.API.Viewer.Plugin
{
    /// <summary>
    /// The class to store audit trail format config to get description based on action.
    /// </summary>
    internal class AuditTrailConfiguration
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(typeof(AuditTrailConfiguration));
        /// <summary>
        /// Lazy's default thread-safe mode runs the private constructor only once, even when the
        /// first calls to Instance are concurrent.
        /// </summary>
        private static readonly Lazy<AuditTrailConfiguration> _lazy = new Lazy<AuditTrailConfiguration>(() =>
        {
            return new AuditTrailConfiguration();
        });

        private static object _synLock = new object();
        private Dictionary<string, string> _descriptions;

        private const string NAME = "name";
        private const string VALUE = "value";

        #endregion Fields



        #region Constructors

        private AuditTrailConfiguration()
        {
            InitializeConfiguration();
        }
        #region Lazy loading

        public static AuditTrailConfiguration Instance
        {
            get
            {
                return _lazy.Value;
            }
        }

        #endregion

        #endregion Constructors

        #region Methods

        private void InitializeConfiguration()
        {
            _descriptions = new Dictionary<string, string>();

            try
            {
                var xDoc = XDocument.Load(TemplatePath.AuditTrailDescriptionFormatConfigPath);

                if (xDoc != null)
                {
                    foreach (var description in xDoc.Descendants("description"))
                    {
                        // Keys are stored without leading dots and in lower case. A repeated name
                        // overwrites the earlier value, so the last element wins. Any exception
                        // ends the loop, but entries read before it are kept.
                        var key = description.GetAttributeValueInXmlNode(NAME).TrimStart('.').ToLower();

                        if (!String.IsNullOrEmpty(key))
                        {
                            _descriptions[key] = description.GetAttributeValueInXmlNode(VALUE);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("There is an error while loading the audit trail description format config file.", ex);
            }
        }

        /// <summary>
        /// To get value from the config to put "metadata" when inserting an entry.
        /// </summary>
        public string GetValueByName(string name)
        {
            try
            {
                // Normalized the same way as at load time, so ".AddDoc" and "adddoc" find the same
                // entry. A null, empty or unknown name gives string.Empty.
                if (!String.IsNullOrEmpty(name) && _descriptions.ContainsKey(name.TrimStart('.').ToLower()))
                {
                    return _descriptions[name.TrimStart('.').ToLower()];
                }
            }
            catch (Exception ex)
            {
                _log.Error("There is an error while retrieving 'value' from the config.", ex);
            }

            return string.Empty;
        }

        #endregion Methods
    }
}
