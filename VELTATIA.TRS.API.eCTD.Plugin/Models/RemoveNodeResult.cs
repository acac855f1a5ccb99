/*
 * Outcome of a node removal: success, a VLM link error flag, removed leaf IDs, an optional error
 * message and an update flag.
 */
using VELTATIA.TRS.API.Core.Models;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class RemoveNodeResult
    {
        public bool IsSuccess { get; set; }
        public bool IsVlmLinkError { get; set; }
        public IEnumerable<long> RemovedLeafs { get; set; }
        public ErrorMessage? ErrorMessage { get; set; }
        public bool IsElnerenUpdated { get; set; }

        /// <summary>
        /// Starts with an empty sequence rather than null, so callers can enumerate the result
        /// without a check.
        /// </summary>
        public RemoveNodeResult()
        {
            RemovedLeafs = Enumerable.Empty<long>();
        }
    }
    }
