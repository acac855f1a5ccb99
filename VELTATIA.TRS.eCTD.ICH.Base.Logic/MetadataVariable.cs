/*
 * Fixes this region's two metadata name lists when the container builds the object. The
 * constructor fills both lists, and the get-only properties return the same instances from then
 * on.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.ICH.Base.Logic;
using Unity;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    /// <summary>
    /// Defines which metadata can be hidden and which can be autocompleted.
    /// </summary>
    public class MetadataVariable : VELTATIA.TRS.Common.ICH.Base.Logic.MetadataVariable
    {
        /// <summary>
        /// The names listed are inherited members, read when this constructor runs.
        /// </summary>
        [InjectionConstructor]
        public MetadataVariable()
        {
            // Autocomplete covers the hidable names plus every metadata folder name.
            HidableMetadata = new List<string>
            {
                DosageForm,
                DosageStrength,
                Excipient,
                Indication,
                Manufacturer,
                NovelExcipient,
                Product,
                Substance,
            };
            // Holds fourteen entries: the eight hidable names and six folder names. A name added
            // to HidableMetadata must also be added here to be autocompleted.
            AutoCompleteMetadata = new List<string>
            {
                DosageForm,
                DosageStrength,
                Excipient,
                Indication,
                Manufacturer,
                NovelExcipient,
                Product,
                Substance,
                SubstanceMetadataFolderName,
                ProductMetadataFolderName,
                Appendix32AMetadataFolderName,
                ExcipientMetadataFolderName,
                IndicationMetadataFolderName,
                NovelExcipientMetadataFolderName
            };
        }
        /// <summary>
        /// These get-only overrides can be assigned only in the constructor.
        /// </summary>
        public override IList<string> HidableMetadata { get; }
        public override IList<string> AutoCompleteMetadata { get; }
    }
}
