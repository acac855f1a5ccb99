/*
 * Publication template with its nodes for browsing, plus a single error message and an untyped
 * ArrayList of further messages.
 */
using System.Collections;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class NeeSPublicationTemplateBrowserModel
    {
        public PublicationModel PublicationTemplate { get; set; }

        public IList<PublicationNodeModel> PublicationNodes { get; set; }

        public string ErrorMsg { get; set; }

        public ArrayList ErrorMsgArr { get; set; }
    }
}
