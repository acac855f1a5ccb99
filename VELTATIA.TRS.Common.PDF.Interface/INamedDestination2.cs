namespace VELTATIA.TRS.Common.PDF.Interface
{
    /// <summary>
    /// Named destination that also gives the Cos object of its action.
    /// </summary>
    public interface INamedDestination2 : INamedDestination
    {
        ICosObject GetActionObj();
    }
}
