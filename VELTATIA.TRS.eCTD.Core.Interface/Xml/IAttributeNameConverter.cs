/*
 * Turns an AttributeName value into its string form.
 */
namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    public interface IAttributeNameConverter
    {
        string ToString(AttributeName attributeName);
    }
}
