using System.Diagnostics.CodeAnalysis;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// AttributeNames implementation
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AttributeNames : IAttributeNames
    {
        /// <summary>
        /// Substance and Type are fixed, non-virtual values that derived classes cannot change; the
        /// virtual members are meant to be overridden.
        /// </summary>
        public string Substance { get; } = "substance";



        /// <summary>
        /// Manufacturer property
        /// </summary>
        public virtual string Manufacturer => throw new System.NotImplementedException();

        /// <summary>
        /// ProductName property
        /// </summary>
        public virtual string ProductName => throw new System.NotImplementedException();

        /// <summary>
        /// Type property
        /// </summary>
        public string Type { get; } = "type";

        /// <summary>
        /// DosageForm property
        /// </summary>
        public virtual string DosageForm => throw new System.NotImplementedException();

        /// <summary>
        /// Excipient property
        /// </summary>
        public virtual string Excipient => throw new System.NotImplementedException();

        /// <summary>
        /// NovelExcipient property
        /// </summary>
        public virtual string NovelExcipient => throw new System.NotImplementedException();

        /// <summary>
        /// Indication property
        /// </summary>
        public virtual string Indication => throw new System.NotImplementedException();

        /// <summary>
        /// PromotionalMaterialType property
        /// </summary>
        public virtual string PromotionalMaterialType => throw new System.NotImplementedException();

        /// <summary>
        /// ApplicationNumber property
        /// </summary>
        public virtual string ApplicationNumber => throw new System.NotImplementedException();

        /// <summary>
        /// FormType property
        /// </summary>
        public virtual string FormType => throw new System.NotImplementedException();
    }
}
