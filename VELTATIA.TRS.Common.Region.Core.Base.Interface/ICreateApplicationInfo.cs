
/*
 * Holds the name, description and submission settings that ICreation.CreateApplication is given.
 */
namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface ICreateApplicationInfo
    {
        ICreateSubmissionInfo CreateSubmissionInfo { get; set; }
        string Description { get; set; }
        string Name { get; set; }
    }
}
