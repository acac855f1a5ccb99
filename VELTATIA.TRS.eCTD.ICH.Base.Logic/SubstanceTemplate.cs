using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    /// <summary>
    /// This class represents a substance and its 23s and 32s template.
    /// </summary>
    public class SubstanceTemplate
    {
        /// <summary>
        /// this property is used as a unique mark for template
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// the 23s template associated to Product property
        /// </summary>
        public IEctdTemplate Template23S;

        /// <summary>
        /// the 32s template associated to Substance property
        /// </summary>
        public IEctdTemplate Template32S;

        /// <summary>
        /// Constructor of SubstanceTemplate
        /// </summary>
        /// <param name="name">a substance has to be of a unique name</param>
        public SubstanceTemplate(string name)
        {
            // The name is fixed at construction because it is the template's unique mark and is
            // also what ToString returns.
            this.Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
