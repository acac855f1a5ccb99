namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Interface
{
    /// <summary>
    /// The environmental risk section of the Thai regional schema: a parent node and its children.
    /// </summary>
    public interface IEnvironRiskSection
    {
        string ParentNodeName { get; set; }
        string[] ChildNodeName { get; set; }
    }
}
