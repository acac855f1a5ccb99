/*
 * Holds an acknowledgement reply, whose check passes only when both success and acknowledged are
 * true.
 */
using System;

namespace VELTATIA.TRS.Viewer.Entity.Cara
{
    public class AckResponse
    {
        public bool success { get; set; }

        public bool acknowledged { get; set; }

        public DateTime time_stamp { get; set; }

        /// <summary>
        /// Virtual, so a derived reply may add conditions; time_stamp plays no part in the result.
        /// </summary>
        public virtual bool CheckResponse()
        {
            if (!this.success || !this.acknowledged)
            {
                return false;
            }

            return true;
        }
    }
}
