/*
 * PDF document type for the ICH layer that only passes each constructor's arguments to the core
 * PDF document, with the parameterless constructor marked for Unity.
 */
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class Document : VELTATIA.TRS.eCTD.Core.Base.Pdf.Document
    {
        [global::Unity.InjectionConstructor]
        public Document()
        {
        }

        public Document(ILeaf leaf) : base(leaf)
        {

        }

        public Document(IFilePath path, IFile file, IDocument document, bool owned) : base(path, file, document, owned)
        {
        }
    }
}
