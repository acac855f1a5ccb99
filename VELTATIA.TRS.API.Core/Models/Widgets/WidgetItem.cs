using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.Core.Models.Widgets
{
    /// <summary>
    /// A dashboard widget, exported through MEF with its Title, Description and Tag metadata.
    /// Authority names the report role that may see it; Privilege is the admin privilege it needs,
    /// None when it needs none.
    /// </summary>
    public abstract class WidgetItem
    {
        public abstract string Name { get; }

        public abstract string Product { get; }

        public abstract string Authority { get; }

        public abstract bool IsVisible { get; }

        public virtual bool IsMultipleWidget => false;

        public abstract string Thumbnail { get; }

        public virtual AdminPrivileges Privilege => AdminPrivileges.None;
    }
}
