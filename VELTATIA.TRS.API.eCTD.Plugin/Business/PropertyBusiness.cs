/*
 * Wraps an IPropertyService so that properties are read and written by key, with every exception
 * logged instead of thrown.
 */
using System;
using System.Reflection;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.Common.Core.Interface;
using log4net;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class PropertyBusiness : IDisposable
    {
        private IPropertyService _propertyService;
        public PropertyBusiness(IPropertyService propertyService)
        {
            this._propertyService = propertyService;
        }

        /// <summary>
        /// Returns null on any failure, including when the service returns null, because calling
        /// ToString on it throws and is caught.
        /// </summary>
        public string GetProperty(string key)
        {
            try
            {
                PropertySetting propertySetting = new PropertySetting();
                return _propertyService.GetProperty(key, propertySetting).ToString();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get property", ex);
            }
            return null;
        }

        public void SetProperty(string key, string value)
        {
            try
            {
                _propertyService.SetProperty(key, value);
                // The service is unloaded after every successful set. A failure in either call is
                // logged and swallowed.
                _propertyService.UnloadService();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to Set property", ex);
            }
        }

        public void Dispose()
        {
        }

        #region Variables

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);  

        #endregion
    }
}
