/*
 * PDF document for ELNEREN that adds nothing to its base class and only forwards its three
 * constructors.
 */
using Unity;

using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Pdf;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic
{
    public class Document : VELTATIA.TRS.eCTD.Core.Base.Pdf.Document
    {
        /// <summary>
        /// Marked for Unity, so this parameterless constructor is used when the type is resolved.
        /// </summary>
        [InjectionConstructor]
        public Document()
            : base()
        {
        }

        public Document(ILeaf leaf)
            : base(leaf)
        {
        }

        public Document(IFilePath path, IFile file, IDocument document, bool owned)
            : base(path, file, document, owned)
        {
        }
    }
}
