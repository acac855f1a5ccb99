/*
 * Reads and writes named property values through the injected IPropertyService, filling each
 * PropertyModel's PropertyValue in place and returning the same object or list. Every method
 * catches any exception, logs it and returns null or false instead of throwing, so callers must
 * check the result. The write methods call UnloadService after their SetProperty calls; the read
 * methods never do. Dispose only drops the service reference and does not dispose the service
 * itself.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Core.Interface;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace VELTATIA.TRS.API.Core.Business
{
    public class PropertyBusiness : IDisposable
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger((System.Reflection.MethodBase.GetCurrentMethod().DeclaringType));
        private IPropertyService _propertyService;

        public PropertyBusiness(IPropertyService propertyService)
        {
            _propertyService = propertyService;
        }

        /// <summary>
        /// Always passes DefaultValue, even when it is null, whereas GetProperties switches to the
        /// one-argument overload for a null default. Returns the same instance it was given.
        /// </summary>
        public PropertyModel GetProperty(PropertyModel property)
        {
            try
            {
                property.PropertyValue = _propertyService.GetProperty(property.PropertyKey, property.DefaultValue);
                return property;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get property", ex);
            }
            return null;
        }

        public IList<PropertyModel> GetProperties(IList<PropertyModel> properties)
        {
            try
            {
                foreach (var property in properties)
                {
                    // Entries with a null or empty key are left untouched but stay in the returned
                    // list, so the output has the same count and order as the input.
                    if (!string.IsNullOrEmpty(property.PropertyKey))
                    {
                        if (property.DefaultValue == null)
                        {
                            property.PropertyValue = _propertyService.GetProperty(property.PropertyKey);
                        }
                        else
                        {
                            property.PropertyValue = _propertyService.GetProperty(property.PropertyKey, property.DefaultValue);
                        }
                    }
                }
                return properties;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get properties", ex);
            }
            return null;
        }

        public bool SetProperty(PropertyModel property)
        {
            try
            {
                _propertyService.SetProperty(property.PropertyKey, property.PropertyValue);
                // UnloadService runs only after a successful set; if SetProperty throws, it is
                // skipped and false is returned.
                _propertyService.UnloadService();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to Set property", ex);
            }
            return false;
        }

        public bool SetProperties(IList<PropertyModel> properties)
        {
            try
            {
                foreach (var property in properties)
                {
                    // One exception stops the loop, so earlier keys stay written, later ones are
                    // not, and UnloadService is never reached.
                    _propertyService.SetProperty(property.PropertyKey, property.PropertyValue.ToString());
                }
                _propertyService.UnloadService();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to Set property", ex);
            }
            return false;
        }

        public void Dispose()
        {
            _propertyService = null;
        }
    }
}
