/*
 * Overrides NodeExtension to return the node_extension constant, so the core id set uses this
 * value.
 */
namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class TemplateNodeId : Common.Core.Logic.TemplateNodeId
    {
        #region const string variable
        public const string node_extension = "node-extension";

        public override string NodeExtension { get; } = node_extension;

        #endregion
    }
}
