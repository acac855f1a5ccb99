/*
 * Turns COM exceptions raised during publishing into a logged error plus a task-log message, and
 * builds publisher temp file paths through an injected page-counter factory. ProcessCOMException
 * checks whether the fault came from the PDF component by looking at the stack trace. It then
 * picks a message variant, falling back to a general one when the node or volume details it needs
 * are missing. It writes to both the server log and the task log, and returns whether processing
 * should go on.
 */
using System;
using System.Runtime.InteropServices;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Helpers
{
    public class PublishAgentUtilities : Interface.IPublishAgentUtilities
    {
        /// <summary>
        /// Factory injected by Unity; it is invoked on every call, so it must be set before
        /// GetPublisherTempFilePath is used.
        /// </summary>
        [Dependency] public Func<VELTATIA.TRS.Common.Core.Interface.IPageCounter> GetPageCounter { get; set; }

        public PublishAgentUtilities()
        {
        }

        public string GetPublisherTempFilePath(string extension = ".tmp", string tempPath = null)
        {
            // The fixed "ipub" argument is passed through unchanged alongside the caller's
            // extension and temp path.
            return GetPageCounter().GetPublisherTempFilePath(extension, tempPath, "ipub");
        }

        /// <summary>
        /// Returns true for errors whose stack trace contains "pdfcom" (matched case-insensitively
        /// through ToLower) and false for any other COM exception; both paths log before returning.
        /// </summary>
        public bool ProcessCOMException(COMException comEx, ILog logger, Common.Core.Interface.ITaskLog taskLogger,
            Interface.Enums.PdfErrorMessageType msgType, IPubNode node, string volName)
        {
            string message;
            bool isContinue;
            if (comEx.StackTrace.ToLower().IndexOf("pdfcom") >= 0)
            {
                string pdfErrorDescription = "No description.";
                string descriptionText = "Description = ";
                int descIndex = comEx.Message.IndexOf(descriptionText);
                // The task logger supplies the description only when the message contains
                // "Description = "; otherwise "No description." is reported.
                if (descIndex >= 0)
                {
                    pdfErrorDescription = taskLogger.HandleMessageException("ProcessCOMException", comEx);
                }

                // Node-specific messages dereference node.Name, so a null node is downgraded; for
                // example, NodePublishing with node == null produces the general "Job failed"
                // text.
                if ((msgType == Interface.Enums.PdfErrorMessageType.NodePublishing ||
                     msgType == Interface.Enums.PdfErrorMessageType.LinkHandling) &&
                    (node == null))
                {
                    msgType = Interface.Enums.PdfErrorMessageType.General;
                }

                // Without a volume name the VolumeLinking text would have nothing to show, so it
                // also falls back to General.
                if ((msgType == Interface.Enums.PdfErrorMessageType.VolumeLinking) &&
                    (Common.Utility.Helper.StringHelper.IsNullOrEmpty(volName, true)))
                {
                    msgType = Interface.Enums.PdfErrorMessageType.General;
                }

                switch (msgType)
                {
                    case Interface.Enums.PdfErrorMessageType.NodePublishing:
                        message =
                            string.Format(
                                "PDF error occurred while processing a pub node. The node document will not be published into the volume output. Check the server log for more details.\r\n[Node Title: {0}]\r\n[File Path: {1}]\r\n[Error: {2}]",
                                node.Name, GetNodeDocumentPathForLogging(node), pdfErrorDescription);
                        break;
                    case Interface.Enums.PdfErrorMessageType.VolumeLinking:
                        message =
                            string.Format(
                                "PDF error occurred while applying link destinations in the volume output. The volume output may have incorrect hyperlinks. Check the server log for more details.\r\n[Volume Name: {0}]\r\n[Error: {1}]",
                                volName, pdfErrorDescription);
                        break;
                    case Interface.Enums.PdfErrorMessageType.LinkHandling:
                        message =
                            string.Format(
                                "PDF error occurred while processing a pub node. The node will not be published into the output location. Check the server log for more details.\r\n[Node Title: {0}]\r\n[File Path: {1}]\r\n[Error: {2}]",
                                node.Name, GetNodeDocumentPathForLogging(node), pdfErrorDescription);
                        break;
                    default:
                        message =
                            string.Format(
                                "PDF error occurred during the publishing job. Job failed. Check the server log for details.\r\n[Error: {0}]",
                                pdfErrorDescription);
                        break;
                }

                // Even the General "Job failed" message still yields true here, because the switch
                // does not affect the return value.
                isContinue = true;
            }
            else
            {
                message = "COM Exception occurred. Please check the server log for details.";
                isContinue = false;
            }

            logger.Error("COM Exception", comEx);
            taskLogger.WriteTaskLog(Common.Data.Interface.Enums.ErrorType.Severe, message, String.Empty);

            return isContinue;
        }

        /// <summary>
        /// Document and outline nodes report their document's DmsRendition, and table nodes report
        /// PDFDmsRendition. Any other node type, a null document, or a null rendition yields an
        /// empty string.
        /// </summary>
        private string GetNodeDocumentPathForLogging(IPubNode node)
        {
            VELTATIA.TRS.Common.Core.Interface.IDmsRendition rendition = null;
            if (node is Common.Core.Interface.IDocumentNode ||
                node is Common.Core.Interface.IOutlineNode)
            {
                var document = node.GetDocument();
                if (document != null)
                {
                    rendition = document.DmsRendition;
                }
            }
            else if (node is Common.Core.Interface.ITableNode)
            {
                rendition = ((Common.Core.Interface.ITableNode)node).PDFDmsRendition;
            }

            return rendition != null ? rendition.FullName : string.Empty;
        }
    }
}
