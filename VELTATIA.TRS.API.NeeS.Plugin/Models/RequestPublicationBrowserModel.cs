/*
 * Wraps request data of any type with a node title, a ViewMode and a list of DMS files.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class RequestPublicationBrowserModel<TData>
    {
        public TData Data { get; set; }

        /// <summary>
        /// The pattern accepts one or more characters, none of them a double quote, single quote,
        /// &lt; or &gt;, so Intro 1 passes and A &lt;b&gt; fails; both validation rules let a null
        /// title through.
        /// </summary>
        [RegularExpression(@"^[^""'<>]*[^""'<>]$", ErrorMessage = "Node title must contain Alpha-Numeric characters, hypens, underscores, or spaces.")]
        [StringLength(500, MinimumLength = 1, ErrorMessage = "Node title length is too long. (Maximum 500 characters).")]

        public string TitleNode { get; set; }
        public ViewMode ViewMode { get; set; }

        public IList<DmsListViewItemModel> DmsFiles { get; set; }
    }
}
