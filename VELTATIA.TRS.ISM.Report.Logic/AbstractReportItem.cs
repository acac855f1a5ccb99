using System.Collections;
using System.Collections.Generic;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.ISM.Report.Logic
{
    /// <summary>
    /// Base of every report: what it is (ID, name, category, product), the variables it asks for,
    /// the choices of each variable and the data for a request.
    /// </summary>
    public abstract class AbstractReportItem
    {
        /// <summary>
        /// Report IDs of the built-in reports are negative and unique.
        /// </summary>
        public abstract long ID { get; }

        public abstract string Name { get; }

        public abstract string Description { get; }

        public abstract string Category { get; }

        public abstract string Product { get; }

        [Dependency]
        public IServiceHelper ServiceHelper { get; set; }

        [Dependency]
        public ReportUtility ReportUtility { get; set; }

        [Dependency]
        public System.Func<ReportManager> ReportManager { get; set; }

        /// <summary>
        /// Localized texts of the report (its names, titles and messages are resource keys).
        /// </summary>
        protected IResourceService ResourceManager => ServiceHelper.ResourceService;

        public abstract IList<ReportVariable> GetVariables();

        /// <summary>
        /// The choices of a list variable; a variable with no list of its own has none.
        /// </summary>
        public virtual IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
        {
            return new List<string>();
        }

        public abstract ReportDataSource GetData(DataRequest dataRequest);

        /// <summary>
        /// The CustomErrorDetail a fault carries; null when its detail is of another type.
        /// </summary>
        protected static CustomErrorDetail GetCustomErrorDetail(System.ServiceModel.Channels.MessageFault fault)
        {
            try
            {
                return fault.GetDetail<CustomErrorDetail>();
            }
            catch (System.Runtime.Serialization.SerializationException)
            {
                return null;
            }
        }
    }
}
