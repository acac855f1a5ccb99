/*
 * Walks the outline nodes of a publication, or of one selected subtree, and reports which chapter
 * and section nodes lack a PDF rendition in the document management store. For each node that has
 * a DMS file, it asks a helper for the PDF content type, can fill in a missing page count, and
 * flags whether a newer DMS version exists. Progress messages, cancellation checks and the final
 * cancellable state go through an optional worker process set by Initialize; without one those
 * calls do nothing. Helpers are created through injected factories at each use rather than held.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;

using Unity;
using Unity;

namespace VELTATIA.TRS.Pub.Main.Logic
{
 public class CheckForPdf
    {
        [InjectionConstructor]
        public CheckForPdf() { }

        /// <summary>
        /// Call this before CheckForPdfRenditions so that status, cancellation and cancellability
        /// reach the worker; if it is not called, the private wrappers skip them.
        /// </summary>
        public void Initialize(IWorkerProcess workerProcess)
        {
            WorkerProcess = workerProcess;
        }

        [Dependency]
        public Func<PubDmsHelper> CreatePubDmsHelper { get; set; }

        [Dependency]
        public Func<PubDragDrop> CreatePubDragDrop { get; set; }

        #region ***** Properties *****

        public IWorkerProcess WorkerProcess { get; set; }

        #endregion

        #region ***** Private Methods *****

        private void UpdateProcessStatus(string msg, MessageSeverity severity)
        {
            if (WorkerProcess != null)
            {
                WorkerProcess.SetStatusMessage(msg, severity);
            }
        }

        private void CheckProcessCancellation()
        {
            if (WorkerProcess != null)
            {
                WorkerProcess.CheckCancellationFlag();
            }
        }

        private void SetProcessCancellable(bool isCancellable)
        {
            if (WorkerProcess != null)
            {
                WorkerProcess.SetCancellable(isCancellable, false);
            }
        }

        #endregion

        #region ***** Public Methods *****

        /// <summary>
        ///  1. check if dms pdf rendition exist
        ///  2. update pdf page count if needed
        /// </summary>
        public ArrayList CheckForPdfRenditions(bool updateDmsRendition, IPubNode selectedNode, IPublication publication)
        {

            // Returned to the caller: names of checked nodes that need attention because they have
            // no document, no DMS file, or no PDF content type.
            ArrayList converted = new ArrayList();

            ArrayList flatNodes = null;
            // A null selectedNode means the whole publication is checked, starting from its root
            // node.
            if (selectedNode == null)
            {
                flatNodes = ((IOutlineNode)publication.RootNode).GetFlatNodes();
            }
            else
            {
                flatNodes = ((IOutlineNode)selectedNode).GetFlatNodes();
            }

            foreach (IPubNode node in flatNodes)
            {
                UpdateProcessStatus("Processing: " + node.Name, MessageSeverity.Warning); 

                // Only chapters, and sections that carry a document, are checked; other nodes are
                // skipped but still pass the cancellation check.
                if (node.NodeType == NodeType.Chapter ||
                    (node.NodeType == NodeType.Section && ((IOutlineNode)node).Document != null))
                {
                    IDocument doc = node.GetDocument();
                    if (doc != null)
                    {
                        DmsFile dmsFile = doc.GetDmsFile();

                        if (dmsFile != null)
                        {
                            // Check for pdf rendition.
                            if (CreatePubDmsHelper().GetPDFContentType(node.DmsRendition, dmsFile, "").Length == 0)
                            {
                                // An empty content type means no PDF rendition was found, so the
                                // node is reported.
                                converted.Add(node.Name);
                            }
                            else if (updateDmsRendition == true)
                            {
                                // The page count is fetched only when a rendition exists,
                                // updateDmsRendition is true and the stored count is still 0.
                                if (doc.PdfPageCount == 0)
                                    CreatePubDragDrop().GetPageCount(doc, true);
                            }

                            // check if newer version available of the Dms.
                            doc.IsNewerVersionAvailable = doc.CheckNewerVersionAvailable(dmsFile);
                            // The newer-version flag is stored on the document whether or not a
                            // rendition was found.
                            if (doc.IsNewerVersionAvailable)
                            {
                                UpdateProcessStatus("Node " + node.Name + " has new document version", MessageSeverity.Warning);
                            }
                        }
                        else
                        {
                            converted.Add(node.Name);
                        }
                    }
                    else
                    {
                        converted.Add(node.Name);
                    }
                }

                // Runs once per node, so a cancellation request is seen between nodes.
                CheckProcessCancellation();
            }
            // Reached after every node is processed; the worker is marked not cancellable before
            // the list is returned.
            SetProcessCancellable(false);
            return converted;

        }
        #endregion
    }
}
