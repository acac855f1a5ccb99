/*
 * Region-level submission. Its substance, product, novel excipient and indication lists come from
 * helper objects made by injected factories. Each list property builds a fresh helper and
 * recomputes its array on every read: substances and products from RootNodeGroup, novel excipients
 * and indications from IchNodeGroup. A submission can be made empty through the injection
 * constructor or filled from creation info.
 */
using System;
using VELTATIA.TRS.Common.ICH.Base.Logic;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using IProduct = VELTATIA.TRS.Common.ICH.Base.Interface.IProduct;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class Submission : Common.Core.Logic.Submission
    {
        private static readonly ILog Log =
            LogManager.GetLogger(typeof(Submission));
        [Dependency]
        public Func<Indication> CreateIndication { get; set; }

        [Dependency]
        public Func<INovelExcipient> CreateNovelExcipient { get; set; }

        [Dependency]
        public Func<IProduct> CreateProduct { get; set; }

        [Dependency]
        public Func<ISubstance> CreateSubstance { get; set; }

        [Dependency]
        public Func<DmsRendition> CreateDmsRendition { get; set; }


        /// <summary>
        /// Calls the factory on each access, so store the array when it is read in a loop.
        /// </summary>
        public ISubstance[] Substances => CreateSubstance().GetListSubstances(RootNodeGroup);


        public IProduct[] Products => CreateProduct().GetListProducts(RootNodeGroup);


        public INovelExcipient[] NovelExcipients => CreateNovelExcipient().GetNovelExcipients(IchNodeGroup);


        public IIndication[] Indications => CreateIndication().GetIndications(IchNodeGroup);


        /// <summary>
        /// Marks this parameterless constructor as the one Unity uses when it resolves the type.
        /// </summary>
        [InjectionConstructor]
        public Submission()
        {
        }

        /// <summary>
        /// A null createSubmissionInfo leaves every property at its default. Otherwise the sequence
        /// number, default copy folder, status, date, both templates and the detached flag are
        /// copied.
        /// </summary>
        public Submission(ICreateSubmissionInfo createSubmissionInfo)
        {
            if (createSubmissionInfo != null)
            {
                SequenceNumber = createSubmissionInfo.SequenceNumber;
                DefaultCopyFolder = createSubmissionInfo.DefaultCopyFolder;
                Status = createSubmissionInfo.Status;
                SubmissionDate = createSubmissionInfo.SubmissionDate;


                RegionalTemplate = createSubmissionInfo.RegionalTemplate;
                IchTemplate = createSubmissionInfo.ICHTemplate;
                IsDetached = createSubmissionInfo.IsDetached;
            }
        }

    }
}
