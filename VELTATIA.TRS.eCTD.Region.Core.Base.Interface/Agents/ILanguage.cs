
/*
 * A language given by full name, short name and country.
 */
namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Agents
{
    public interface ILanguage
    {
        string FullName { get; }
        string Name { get; }
        string Country { get; }
    }
}
