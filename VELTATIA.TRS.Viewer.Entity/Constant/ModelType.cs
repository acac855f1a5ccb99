/*
 * Two model names as constants, each value equal to its member name.
 */
namespace VELTATIA.TRS.Viewer.Entity.Constant
{
    public class ModelType
    {
        public const string FirstDocModel = "FirstDocModel";
        public const string ReferenceModel = "ReferenceModel";
    }
}
