namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    /// <summary>
    /// Unlike Modules, this has None and All for filtering.
    /// </summary>
    public enum ModuleType
    {
        None, All, M1, M2, M3, M4, M5,
        Module2,
        // Other spellings callers use for All and M1
        ALL = All,
        Module1 = M1
    }
}
