using System;
using System.IO;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    /// <summary>
    /// A publisher of hybrid output: every document keeps a file of its own in the output folder
    /// (merged documents go into their merge parent's file), so links between documents are
    /// remote links by relative path.
    /// </summary>
    public abstract class HybridPublisher : Publisher
    {
        /// <summary>
        /// The path, below the output folder, of the file the counter's document is written to.
        /// </summary>
        protected abstract string GetOutputPath(IPageCounter counter);

        /// <summary>
        /// The path of the destination's file as seen from the folder of the source's file, with
        /// forward slashes as PDF file specifications use them (e.g. "../m2/doc.pdf").
        /// </summary>
        public string GetRelativePath(IPageCounter sourceCounter, IPageCounter destinationCounter)
        {
            var sourceFolder = Path.GetDirectoryName(Path.Combine("output", GetOutputPath(sourceCounter))) ?? "output";
            var destination = Path.Combine("output", GetOutputPath(destinationCounter));
            return Path.GetRelativePath(sourceFolder, destination).Replace(Path.DirectorySeparatorChar, '/').Replace('\\', '/');
        }

        /// <summary>
        /// The page a merged sub-document starts on inside its merge parent's combined file.
        /// </summary>
        public int GetCombinedDocumentTargetPageNum(IPageCounter destination)
        {
            var parent = ((IDocumentNode)destination.PubNode).GetMergeParent();
            if (parent == null)
                throw new ArgumentException("The destination is not a merged sub-document.", nameof(destination));
            return _counterMap[parent.ID].GetDocumentStartPageNumber(destination);
        }
    }
}
