/*
 * Disposable regional client contract. It exposes the start sequence, a settable option to inherit
 * ICH metadata, and the regional and ICH templates. Creation, auto-rename, auto-title, submission,
 * open and edit are all settable factory delegates, so each can be replaced.
 */
using VELTATIA.TRS.Common.Core.Interface;
using System;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IClientRegion : VELTATIA.TRS.Common.Region.Core.Base.Interface.IClientRegion, System.IDisposable
    {
        string StartSequence { get; }
        bool OptionToInheritIchMetadata { get; set; }
        IEctdTemplate RegionalTemplate { get; }
        IEctdTemplate ICHTemplate { get; }
        Func<VELTATIA.TRS.Common.Region.Core.Base.Interface.ICreation> Creation { get; set; }
        Func<VELTATIA.TRS.eCTD.Core.Interface.IAutoRenameModule> AutoRenameLogic { get; set; }
        Func<VELTATIA.TRS.eCTD.Core.Interface.IAutoTitleModule> AutoTitleLogic { get; set; }
        /// <summary>
        /// A delegate rather than a stored submission, so every read can return the current
        /// submission.
        /// </summary>
        Func<ISubmission> Submission { get; set; }
        Func<VELTATIA.TRS.Common.Region.Core.Base.Interface.IOpen> Open { get; set; }
        Func<VELTATIA.TRS.Common.Region.Core.Base.Interface.IEdit> Edit { get; set; }
    }
}
