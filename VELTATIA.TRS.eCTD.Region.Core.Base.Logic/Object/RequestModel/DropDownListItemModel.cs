/*
 * Holds a name and a version for one drop-down list item.
 */
using System;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Object.RequestModel
{
    public class DropDownListItemModel
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
