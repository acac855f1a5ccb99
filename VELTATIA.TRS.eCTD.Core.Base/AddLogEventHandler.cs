/*
 * Delegate signature for handlers that receive a process log from a sender.
 */
using logProcess = VELTATIA.TRS.Common.Core.Interface.IProcessLog;

namespace VELTATIA.TRS.eCTD.Core.Base
{
  public delegate void AddLogEventHandler(object sender, logProcess processLog);
}
