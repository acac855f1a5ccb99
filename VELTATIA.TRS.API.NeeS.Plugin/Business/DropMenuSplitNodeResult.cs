namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Outcome of splitting a node; sent to the client by name.
    /// </summary>
    public enum DropMenuSplitNodeResult
    {
        Exception
    }
}
