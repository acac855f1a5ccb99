/*
 * Extends MessageModel with a worker's status, name, start and end times, error and warning
 * counts, display colour and font style, action flags and arbitrary return data. Nullable counts
 * and flags let a message leave those values unset.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.Drawing;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess
{
    public class WorkerMessageModel : MessageModel
    {
        public WorkerMessageModel() { }

        /// <summary>
        /// A null processData is tolerated and leaves WorkerName null.
        /// </summary>
        public WorkerMessageModel(IWorkerProcessData processData)
        {
            if (processData != null)
            {
                this.WorkerName = processData.WorkerName;
            }
        }

        public string StatusName { get; set; }

        public WorkerProcessStatus Status { get; set; }

        public string WorkerName { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public int? NumberOfError { get; set; }

        public int? NumberOfWarning { get; set; }

        /// <summary>
        /// The colour defaults to black as an HTML colour string; ToHtml gives "Black" for this
        /// named colour.
        /// </summary>
        public string MessageColor { get; set; } = ColorTranslator.ToHtml(Color.Black);

        public FontStyle MessageStyle { get; set; }

        public bool? IsCancel { get; set; }

        public bool? IsEnableAction { get; set; }

        public object ReturnData { get; set; }
    }
}
