namespace VELTATIA.TRS.API.eCTD.Plugin.Resources
{
    /// <summary>
    /// Keys of the eCTD plugin's error messages; each key is also its localizer lookup name.
    /// </summary>
    public static class ErrorMessage
    {
        public const string RequiredField = "{0} is required.";
    }
}
