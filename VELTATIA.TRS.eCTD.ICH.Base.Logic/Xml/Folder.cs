/*
 * Represents an XML folder element in the ICH backbone and decides how a leaf is written when
 * building cumulative output.
 */
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using Unity;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.eCTD.ICH.Base.Interface.Xml;
using VELTATIA.TRS.eCTD.Core.Interface;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic.Xml
{
    public class Folder : VELTATIA.TRS.eCTD.Core.Base.Xml.Folder
    {
        [InjectionConstructor]
        public Folder()
            : base()
        {
        }

        public Folder(IXmlElement element)
            : base(element)
        {
        }

        /// <summary>
        /// When isCurrent, newLeaf replaces refLeaf if one is given. Otherwise it goes after
        /// lastElement, or through InsertLeaf when there is no lastElement. When not current, only
        /// refLeaf is removed, and if refLeaf is null nothing changes.
        /// </summary>
        public override void CreateDeleteLeafCumulative(ILeafElement newLeaf, ILeafElement refLeaf, IXmlElement lastElement, bool isCurrent)
        {
            if (isCurrent)
            {
                if (refLeaf == null)
                {
                    if (lastElement == null)
                        InsertLeaf(newLeaf);
                    else
                        InsertLeafAfter(newLeaf, lastElement);
                }
                else
                    ReplaceLeaf(newLeaf, refLeaf);
            }
            else if (refLeaf != null)
                RemoveLeaf(refLeaf);
        }
    }
}
