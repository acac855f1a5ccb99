using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using log4net;
using System;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    /// <summary>
    /// Helpers for the publishing agent.
    /// </summary>
    public interface IPublishAgentUtilities
    {
        /// <summary>
        /// Builds a temporary file path; the default extension is ".tmp" and a null tempPath leaves
        /// the folder to the implementation.
        /// </summary>
        String GetPublisherTempFilePath(String extension = ".tmp", String tempPath = null);

        /// <summary>
        /// This function is called when a COM exception has occurred. The severity of the COM exception
        /// is evaluated and action taken accordingly.
        /// </summary>
        /// <param name="comEx">COM Exception object</param>
        /// <param name="logger">Log4Net logging object</param>
        /// <param name="taskLogger">Task log object</param>
        /// <param name="msgType">PDF Error Message type</param>
        /// <param name="node">Node  object</param>
        /// <param name="volName">The volume name</param>
        /// <returns></returns>
        Boolean ProcessCOMException(COMException comEx, ILog logger, ITaskLog taskLogger, PdfErrorMessageType msgType, IPubNode node, String volName = null);
    }
}
