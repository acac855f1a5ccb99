/*
 * Holds descriptive data as plain string properties, dates included, so no format is checked here.
 * One member, DocumentDescriptions, is a list of the same type, which lets entries nest into a
 * tree. The class has no behaviour of its own.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.eCTD.Core.Base.Model
{
    public class EAEUProperties
    {
        public string FileIndicator { get; set; }
        public string RegFileName { get; set; }
        public string RegDocCode { get; set; }
        public string RegDocName { get; set; }
        public string RegFileCode { get; set; }
        public string ValidityDate { get; set; }
        public string EntityName { get; set; }
        public string Details { get; set; }
        public string CreationDate { get; set; }
        public string AttEnumText { get; set; }
        public string AttKindEnumCode { get; set; }
        public string AttKindName { get; set; }
        public string DocId { get; set; }
        public string DocName { get; set; }
        public string SectionNumber { get; set; }
        /// <summary>
        /// Each entry is another EAEUProperties, so descriptions can nest to any depth; the list
        /// stays null until a caller assigns it.
        /// </summary>
        public IList<EAEUProperties> DocumentDescriptions { get; set; }
        public string ActiveSubstanceName { get; set; }
        public string AuxiliarySubstanceName { get; set; }
        public string DrugProductName { get; set; }
        public string IndicationText { get; set; }
        public string ManufacturerName { get; set; }
    }
}
