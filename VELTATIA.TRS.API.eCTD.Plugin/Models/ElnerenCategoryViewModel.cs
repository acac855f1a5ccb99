/*
 * View model for a named category value attached to a node group. It builds a combined key from
 * name and value and compares itself with an IElnerenCategory.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using System.Diagnostics.CodeAnalysis;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class ElnerenCategoryViewModel : Core.Models.ModelBase
    {
        public string Name { get; set; }
		public string InfoType { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Joins the two parts with an asterisk: Name "A" and Value "B" give "A*B". A null part
        /// becomes empty text, so null and "" give the same key.
        /// </summary>
        public string CombineName => $"{Name}*{Value}";
        public INodeGroup NodeGroup { get; set; }
        public bool IsValidCategory { get; set; }

        /// <summary>
        /// Matches on Name and Value only, using ordinal string equality. NodeGroup, InfoType and
        /// IsValidCategory are ignored, and a null argument throws.
        /// </summary>
        public bool IsEqual(IElnerenCategory elnerenCtg)
        {
            return Name == elnerenCtg.Name && Value == elnerenCtg.Value;
        }

		/// <summary>
		/// Get-only with a fixed initializer, so every instance reports the same value.
		/// </summary>
		public string TemplateNodeId { get; } = "elneren-si-c";

    }
}
