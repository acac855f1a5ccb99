/*
 * Command logic that reports the element name of a selected folder node.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands;
using VELTATIA.TRS.eCTD.Core.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Commands
{
    public class CopyElementNameCommandLogic : ICopyElementNameCommandLogic
    {
        /// <summary>
        /// Returns node.ElementName unchanged; a null node throws NullReferenceException.
        /// </summary>
        public virtual string GetSelectedElementName(IFolderObject node)
        {
            return node.ElementName;
        }
    }
}
