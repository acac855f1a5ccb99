/*
 * Base class for eCTD client regions. It works out where a region's XML file goes and which
 * templates it uses, based on the current submission. Its collaborators are Unity-injected
 * factories that are called each time they are needed. The path is built in steps: FolderPath is
 * "m1/" plus Name, FileName adds ".xml" to FileNameWithoutExtension, and FilePath joins the two
 * with "/". For example, Name "us" and base name "us-regional" give "m1/us/us-regional.xml".
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using System;
using Unity;
using clr = VELTATIA.TRS.Common.Region.Core.Base.Logic;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public abstract class ClientRegion : clr.ClientRegion, IClientRegion
    {
        [Dependency]
        public Func<Common.Region.Core.Base.Interface.ICreation> Creation { get; set; }

        [Dependency]
        public Func<Common.Region.Core.Base.Interface.IEdit> Edit { get; set; }

        [Dependency]
        public Func<ApplicationExplorerLogic> RegionalApplicationExplorerLogic { get; set; }

        [Dependency]
        public Func<eCTD.Core.Interface.IAutoRenameModule> AutoRenameLogic { get; set; }

        [Dependency]
        public Func<eCTD.Core.Interface.IAutoTitleModule> AutoTitleLogic { get; set; }

        [Dependency]
        public Func<PlaceHolderDlgLogic> PlaceHolderDialogLogic { get; set; }

        [Dependency]
        public Func<eCTD.Core.Base.FrameworkCommon> RegionFrameworkCommon { get; set; }

        [Dependency]
        public Func<ISubmission> Submission { get; set; }
        
        public override string FileName => FileNameWithoutExtension + ".xml";
        public override string FilePath => FolderPath + "/" + FileName;
        public override string FolderPath => "m1/" + Name;

        /// <summary>
        /// The default first sequence number is four zero digits. A region can override it.
        /// </summary>
        public virtual string StartSequence => "0000";

        public virtual bool OptionToInheritIchMetadata { get; set; } = true;

        public virtual IEctdTemplate RegionalTemplate
        {
            get
            {
                // The lookup key joins the submission's region and version with a hyphen, so
                // region "us" and version "2.3" give "us-2.3". The category is REGIONAL and the
                // type is CHAPTER. The Submission factory is called three times here, once for
                // each value read.
                return Submission().GetTemplate(Submission().Region + "-" + Submission().Version, "REGIONAL", "CHAPTER");
            }
        }

        public virtual IEctdTemplate ICHTemplate
        {
            get
            {
                // The ICH template uses the ICH region and version and the INTERNATIONAL category.
                return Submission().GetTemplate(Submission().IchRegion + "-" + Submission().IchVersion, "INTERNATIONAL", "CHAPTER");
            }
        }

        public abstract void Dispose();
    }
}
