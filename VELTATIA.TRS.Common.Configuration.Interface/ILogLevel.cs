/*
 * Pairs a name with a level, both held as strings.
 */
namespace VELTATIA.TRS.Common.Configuration.Interface
{
    public interface ILogLevel
    {
        string Name { get; set; }

        string Level { get; set; }
    }
}
