namespace VELTATIA.TRS.eCTD.ICH.Base.Interface.Enum
{
    /// <summary>
    /// Moves of a metadata folder among its siblings.
    /// </summary>
    public enum Operation
    {
        MoveUp,
        MoveDown
    }
}
