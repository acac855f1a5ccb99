/*
 * Names a per-user custom filter with optional Ich and regional template keys and a user group
 * navigation property.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class EctdCustomfilter
    {
        public long CustomFilterKey { get; set; }
        public long UserKey { get; set; }
        public string CustomFilterName { get; set; }
        public long? IchTemplateKey { get; set; }
        public long? RegionalTemplateKey { get; set; }
        public long? IsPublic { get; set; }

        public virtual VelvovoUsergroup VelvovoUsergroup { get; set; }

        public EctdCustomfilter()
        {
            // New filters start with IsPublic at 0 instead of null.
            IsPublic = 0;
        }
    }
}
