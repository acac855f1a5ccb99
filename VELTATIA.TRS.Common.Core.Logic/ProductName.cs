/*
 * Holds a product name and an optional type label, turning a null name into an empty string so
 * IsValid can judge it. The type is the enum value's name, or empty when none is given.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class ProductName : IProductName
    {
        #region Constructor
        public ProductName(string name, ProductNameType type)
        {
            
            if (name == null)
                name = string.Empty;
            this.Name = name;
            this.Type = type.ToString();
        }

        public ProductName(string name)
        {
            if (name == null)
                name = string.Empty;
            this.Name = name;
            this.Type = string.Empty;
        }

        #endregion

        #region Public members
        public virtual bool IsValid
        {
            get
            {
                var name = this.Name;
                // IsValid is false only for an empty name, because the constructors never leave
                // Name null.
                return !string.IsNullOrEmpty(name);
            }
        }

        public string Type { get; set; }

        #endregion

        public string TemplateNodeId { get; } = "us-admin-pd-pn";

        #region Interface IProductName members

        public string Name { get; } = null;
        #endregion

    }
}
