namespace VELTATIA.TRS.Common.PDF.Interface.Enums
{
    /// <summary>
    /// Action kinds stored in ActionInfo.Action; the numbers are the ACT_ values of AfcConst.
    /// NeedAnalysis marks an action not yet read, which counts as no action.
    /// </summary>
    public static class ActionTypes
    {
        public const int GoTo = 0;
        public const int GoToR = 1;
        public const int Launch = 2;
        public const int URI = 3;
        public const int NeedAnalysis = 4;
    }
}
