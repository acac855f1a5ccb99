/*
 * Region-level PDF document type that adds no behavior of its own; each of its constructors
 * forwards unchanged to the core Pdf Document. The parameterless constructor is marked for Unity
 * injection, so the container builds instances through it rather than through the overloads that
 * take a leaf, or a path, file and document.
 */
using Unity;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Pdf;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface.Archive;
using VELTATIA.TRS.WCF.DMS.Domain;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.eCTD.Core.Base.Pdf;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using Unity;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public class Document : VELTATIA.TRS.eCTD.Core.Base.Pdf.Document
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        [InjectionConstructor]
        public Document()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="leaf"></param>
        public Document(ILeaf leaf)
            : base(leaf)
        {
        }

        /// <summary>
        /// Path, DMS file, PDF document and ownership flag all go straight to the base, which
        /// decides what owned controls.
        /// </summary>
        public Document(IFilePath path, IFile file, VELTATIA.TRS.Common.PDF.Interface.IDocument document, bool owned)
            : base(path, file, document, owned)
        {
        }

        #endregion
    }
}
