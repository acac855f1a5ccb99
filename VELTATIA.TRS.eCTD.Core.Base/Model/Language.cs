/*
 * Pairs a display name with a code, with no behaviour.
 */
namespace VELTATIA.TRS.eCTD.Core.Base.Model
{
    public class Language
    {
        public string Name { get; set; }
        public string Code { get; set; }
    }
}
