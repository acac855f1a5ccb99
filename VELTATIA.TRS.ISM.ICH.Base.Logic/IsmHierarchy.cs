/*
 * Supplies the custom table names for this module's hierarchy: each call builds a new ArrayList
 * holding nine fixed strings. The method is virtual, so a subclass can override the list.
 */
using VELTATIA.TRS.Common.ICH.Base.Logic;
using VELTATIA.TRS.ISM.ICH.Base.Interface;
using System.Collections;

namespace VELTATIA.TRS.ISM.ICH.Base.Logic
{
    public class IsmHierarchy : IIsmHierarchy
    {
        public virtual ArrayList SetCustomTableICH()
        {
            ArrayList CustomTableList = new ArrayList();

            // The insertion order below is the order callers receive.
            CustomTableList.Add("Product");
            CustomTableList.Add("Product Manufacturer");
            CustomTableList.Add("Substance");
            CustomTableList.Add("Substance Manufacturer");
            CustomTableList.Add("Dosage Form");
            CustomTableList.Add("Dosage Strength");
            CustomTableList.Add("Excipient");
            CustomTableList.Add("Indication");
            CustomTableList.Add("Novel Excipient");

            return CustomTableList;
        }
    }
}
