/*
 * Reads per-user display preferences for the eCTD tree and the publisher views from the property
 * service. Each property key is built from a fixed prefix plus the logged-in user's name. The
 * service helper is created once from the injected factory and cached. No preference value is
 * cached, so every property read queries the service again.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using System;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class PreferenceSettings : IPreferenceSettings
    {
        private IServiceHelper _serviceHelper;

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Stays null if no factory was injected.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        public PreferenceSettings()
        {
        }

        public bool AutoLoadEctdTreee
        {
            get
            {
                // With nobody logged in, auto-load defaults to on; otherwise, for a user named
                // admin, the key read is ECTDTree.AutoLoad.admin, with "True" passed as the
                // default argument.
                if (ServiceHelper.LoginService.User == null)
                    return true;
                else
                    return new ConvertHelper().ToBoolean(ServiceHelper.PropertyService.GetProperty("ECTDTree.AutoLoad." + ServiceHelper.LoginService.User.Name, "True"));
            }
        }

        public bool EctdShowNewVersionIndicator
        {
            get
            {
                // Both eCTD indicators report off whenever auto-load is off or nobody is logged
                // in, whatever their own stored values.
                if (!AutoLoadEctdTreee)
                    return false;
                if (ServiceHelper.LoginService.User == null)
                    return false;
                return new ConvertHelper().ToBoolean(ServiceHelper.PropertyService.GetProperty("Ectd.NewVersionIndicator.Show." + ServiceHelper.LoginService.User.Name, "False"));
            }
        }

        public bool EctdShowPdfRenditionIndicator
        {
            get
            {
                if (!AutoLoadEctdTreee)
                    return false;
                if (ServiceHelper.LoginService.User == null)
                    return false;
                return new ConvertHelper().ToBoolean(ServiceHelper.PropertyService.GetProperty("Ectd.PdfRenditionIndicator.Show." + ServiceHelper.LoginService.User.Name, "False"));
            }
        }

        public bool PubShowNewVersionIndicator
        {
            get
            {
                // The publisher indicators do not depend on auto-load and pass "True" as their
                // default, unlike the eCTD ones.
                if (ServiceHelper.LoginService.User == null)
                    return false;
                return new ConvertHelper().ToBoolean(ServiceHelper.PropertyService.GetProperty("Pub.NewVersionIndicator.Show." + ServiceHelper.LoginService.User.Name, "True"));
            }
        }

        public bool PubShowPdfRenditionIndicator
        {
            get
            {
                if (ServiceHelper.LoginService.User == null)
                    return false;
                return new ConvertHelper().ToBoolean(ServiceHelper.PropertyService.GetProperty("Pub.PdfRenditionIndicator.Show." + ServiceHelper.LoginService.User.Name, "True"));
            }
        }


    }
}
