/*
 * Pairs a list of name items with the printer drop-down kind it fills; the parameterless
 * constructor leaves both null or default.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PrinterOptionDropDownModel
    {
        public List<NameItemModel> DropDownData { get; set; }
        public PrinterOptionDropDownType PrinterDropDownType { get; set; }

        public PrinterOptionDropDownModel()
        {
        }

        /// <summary>
        /// Stores the caller's list reference as is, so later changes to that list show up in this
        /// model.
        /// </summary>
        public PrinterOptionDropDownModel(PrinterOptionDropDownType printerDropDownType, List<NameItemModel> dropDownData)
        {
            DropDownData = dropDownData;
            PrinterDropDownType = printerDropDownType;            
        }
    }
}
