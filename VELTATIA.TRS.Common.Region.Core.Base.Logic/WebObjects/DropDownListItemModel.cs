/*
 * Name and version pair for one drop-down list entry.
 */
namespace VELTATIA.TRS.Common.Region.Core.Base.Logic.WebObjects
{
    public class DropDownListItemModel
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
