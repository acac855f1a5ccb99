using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.Common.PDF.Interface;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    /// <summary>
    /// Represent the object is contained the instance of document lifecycle
    /// </summary>
    public class Document : Core.Base.Logic.Document
    {
        /// <summary>
        /// Normal constructor called by Unity
        /// </summary>
        [InjectionConstructor]
        public Document() : base()
        {
        }

        /// <summary>
        /// Builds the document around an existing leaf.
        /// </summary>
        public Document(ILeaf leaf)
            : base(leaf)
        {
        }

        /// <summary>
        /// The owned flag is passed straight to the base constructor.
        /// </summary>
        public Document(IFilePath path, IFile file, IDocument document, bool owned)
            : base(path, file, document, owned)
        {
        }
    }
}
