/*
 * Regional product entry whose constructors all forward to the base class.
 */
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.ICH.Base.Logic;
using System.Xml.Serialization;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    /// <summary>
    /// The Product item can be add, edit and delete
    /// </summary>
    public class Product : VELTATIA.TRS.Common.ICH.Base.Logic.Product
    {
        [global::Unity.InjectionConstructor]
        public Product() { }

        /// <summary>
        /// Chains to the seven-argument overload with a null folder name.
        /// </summary>
        public Product(string name, string dosageForm, string dosageStrength, string manufacturer,
            string substance, IExcipient[] excipients)
            : this(name, dosageForm, dosageStrength, manufacturer, substance, null, excipients)
        { }

        /// <summary>
        /// Passes every argument to the base class in the same order.
        /// </summary>
        public Product(string name, string dosageForm, string dosageStrength, string manufacturer,
            string substance, string folderName, IExcipient[] excipients)
            : base(name, dosageForm, dosageStrength, manufacturer, substance, folderName, excipients)
        { }

    }

}
