/*
 * Lists the subtypes that the current license allows. It resolves a subtype manager from the DI
 * container and filters the manager's results through LicenseBusiness. The manager is built around
 * a subtype DB access object, which is resolved lazily and cached per instance, one for each value
 * of the transaction flag. GetSubtypes only takes the non-transactional path.
 */
using VELTATIA.TRS.Viewer.Administration.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Interface;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.API.Core;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator
{
    public class SubtypeConfigurationBusiness : ViewerBaseBusiness
    {
        private static ILog _log = LogManager.GetLogger(typeof(SubtypeConfigurationBusiness));
        private LicenseBusiness _licenseBusiness;
        private ISubTypeDBAccess _subTypeDBAccessWithoutTransaction;
        private ISubTypeDBAccess _subTypeDBAccessWithTransaction;

        public SubtypeConfigurationBusiness(LicenseBusiness licenseBusiness)
        {
            _licenseBusiness = licenseBusiness;
        }

        private ISubtypeManagerBusiness GetSubtypeManagerBusiness(bool isTransaction = false)
        {
            try
            {
                return DIContainerAccess.Instance.Resolve<ISubtypeManagerBusiness>(new List<object> {
                    GetSubTypeDBAccess(isTransaction)
                });
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Subtype Manager Business.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// On first use for a flag, the DB access is resolved with that flag as its constructor
        /// argument and then reused. Every manager this instance builds for the same flag therefore
        /// shares one access object.
        /// </summary>
        private ISubTypeDBAccess GetSubTypeDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                return _subTypeDBAccessWithTransaction ?? (_subTypeDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<ISubTypeDBAccess>(new List<object>() { true }));
            }
            return _subTypeDBAccessWithoutTransaction ?? (_subTypeDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<ISubTypeDBAccess>(new List<object>() { false }));
        }

        public IEnumerable<Subtype> GetSubtypes()
        {
            return GetSubtypeManagerBusiness().GetSubtypes().Where(s => _licenseBusiness.IsSupportNonEctd(s.Type));
        }
    }
}
