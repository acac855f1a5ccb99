/*
 * Groups the messages of a placeholder template import; the constructor starts Messages as an
 * empty list, so callers can add to it at once.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class ImportPlaceholderTemplateResult
    {
        public IList<ImportPlaceholderTemplateMessage> Messages { get; set; }

        public ImportPlaceholderTemplateResult()
        {
            Messages = new List<ImportPlaceholderTemplateMessage>();
        }
    }
}
