namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Why the split-by-page dialog could not load; sent to the client by name.
    /// </summary>
    public enum DropMenuLoadSplitDocumentPageNumberResult
    {
        AdobeAccessDenied,
        AdobeException,
        Exception
    }
}
