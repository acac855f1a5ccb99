/*
 * Names a code system, the tag names and attribute it covers, and an IsOld flag.
 */
namespace VELTATIA.TRS.Common.Configuration.Interface
{
    public interface IValidXMLContext
    {
        string CodeSystem { get; set; }

        string TagNames { get; set; }

        string AttributeName { get; set; }

        bool IsOld { get; set; }
    }
}
