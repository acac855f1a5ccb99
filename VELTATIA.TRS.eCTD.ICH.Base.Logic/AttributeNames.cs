using VELTATIA.TRS.Common.ICH.Base.Logic;
using VELTATIA.TRS.eCTD.Core.Base;

using Unity;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    /// <summary>
    /// Attribute names as written in the XML, all lower case with dashes.
    /// </summary>
    public class AttributeNames : VELTATIA.TRS.Common.ICH.Base.Logic.AttributeNames
    {
        /// <summary>
        /// Gets the manufacturer.
        /// </summary>
        /// <value>The manufacturer.</value>
        public override string Manufacturer { get; } = "manufacturer";

        /// <summary>
        /// Gets the product name.
        /// </summary>
        /// <value>The product name.</value>
        public override string ProductName { get; } = "product-name";

        /// <summary>
        /// Gets the dosage form.
        /// </summary>
        /// <value>The dosage form.</value>
        public override string DosageForm { get; } = "dosageform";

        /// <summary>
        /// Gets the excipient.
        /// </summary>
        /// <value>The excipient.</value>
        public override string Excipient { get; } = "excipient";

        /// <summary>
        /// Gets the novel excipient.
        /// </summary>
        /// <value>The novel excipient.</value>
        public override string NovelExcipient { get; } = "novel-excipient";

        /// <summary>
        /// Gets the indication.
        /// </summary>
        /// <value>The indication.</value>
        public override string Indication { get; } = "indication";
    }
}
