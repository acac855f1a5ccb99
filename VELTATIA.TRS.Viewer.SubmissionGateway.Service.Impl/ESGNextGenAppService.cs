/*
 * Exposes submission gateway operations as an application service: adding a submission, listing
 * gateways, reading one submission's details, storing acknowledgements and reading a config entry.
 * Each public method hands its work to a business object that GetESGNextGenBusiness resolves from
 * the DI container. That object is built with a data-access object and the CurrentUser inherited
 * from BaseService. Data-access objects are resolved lazily and cached per service instance, one
 * for transactional use and one for non-transactional use. Every public method here takes the
 * non-transactional path.
 */
using log4net;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using VELTATIA.TRS.Viewer.Common.Service;
using VELTATIA.TRS.Viewer.SubmissionGateway.Service.Contract;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.SubmissionGateway.DataAccess.Interface;
using VELTATIA.TRS.Viewer.SubmissionGateway.ESGNextGen.Interface;
using UserManagement = VELTATIA.TRS.Viewer.UserManagement;
using veltatia_SGEntity = VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionGateway;
using VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionGateway;

namespace VELTATIA.TRS.Viewer.SubmissionGateway.Service.Impl
{
    public class ESGNextGenAppService : BaseService, IESGNextGenAppService
    {
        static ILog _log = LogManager.GetLogger(typeof(ESGNextGenAppService));

        /// <summary>
        /// Each field holds only an object resolved with its own flag value.
        /// </summary>
        private IESGNextGenDBAccess _esgNextGenDBAccessWithTransaction = null;
        private IESGNextGenDBAccess _esgNextGenDBAccessWithoutTransaction = null;

        /// <summary>
        /// The flag picks the cache field and is also passed to the container as the constructor
        /// argument, so later calls on this instance with the same flag reuse one object.
        /// </summary>
        private IESGNextGenDBAccess GetESGNextGenDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                return _esgNextGenDBAccessWithTransaction ?? (_esgNextGenDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<IESGNextGenDBAccess>(parameterValues: new List<object> { isTransaction }));
            }
            else
            {
                return _esgNextGenDBAccessWithoutTransaction ?? (_esgNextGenDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<IESGNextGenDBAccess>(parameterValues: new List<object> { isTransaction }));
            }
        }

        private IESGNextGenBusiness GetESGNextGenBusiness(bool isTransaction = false)
        {
            // A new business object is resolved on every call, but it receives the cached
            // data-access object. CurrentUser is read at call time.
            return DIContainerAccess.Instance.Resolve<IESGNextGenBusiness>(parameterValues: new List<object> { GetESGNextGenDBAccess(isTransaction), CurrentUser });
        }

        public int AddESGNextGenSubmission(veltatia_SGEntity.ESGNextGenSubmission esgSubmission)
        {
            // Turns the business layer's boolean into 1 on success and -1 on failure.
            return GetESGNextGenBusiness().AddESGSubmission(esgSubmission)?1: -1;
        }

        public List<veltatia_SGEntity.ESGNextGenSubmission> GetSubmissionGateways()
        {
            return GetESGNextGenBusiness().GetSubmissionGateways();
        }

        #region Submission Gateway Web API(*****)
        /// <summary>
        /// Get submision's all info
        /// </summary>
        /// <param name="coreId"></param>
        /// <returns></returns>
        public veltatia_SGEntity.ESGNextGenSubmission GetSubmissionDetail(string coreId)
        {
            return GetESGNextGenBusiness().GetSubmissionDetail(coreId);
        }

        /// <summary>
        /// Add Acknowleges
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public long AddAcknowleges(List<ESGNextGenStatusDetail> items)
        {
            return GetESGNextGenBusiness().AddAcknowleges(items);
        }

        public ESGNextGenConfig GetESGNextGenConfig(string configEntry)
        {
            return GetESGNextGenBusiness().GetESGNextGenConfig(configEntry);
        }
        #endregion
    }
}
