using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Main.Interface;

namespace VELTATIA.TRS.Pub.Main.Logic.ImportEngine
{
    /// <summary>
    /// The import an ImportIxp or ImportIxp3 reader works for: the standard document and the
    /// publication being built, and the logic that creates their nodes and handles cancellation.
    /// </summary>
    public class ImportEngine
    {
        public IStandardDoc StandardDoc { get; set; }

        public IPublication Publication { get; set; }

        public IImportEngineLogic ImportEngineLogic { get; set; }
    }
}
