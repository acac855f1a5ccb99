namespace VELTATIA.TRS.Job.Interface.Enums
{
    /// <summary>
    /// Keys (the member names) of the automation job's step flags in the job options' Property
    /// collection: whether the job compiles, creates a publication and publishes.
    /// </summary>
    public enum AutomationJobProperty
    {
        Compile = 0,
        CreatePublication = 1,
        Publish = 2,
        // The eCTD plugin's names for the same flags: equal values give one key for both spellings.
        DoCompile = Compile,
        DoCreatePublication = CreatePublication,
        DoPublish = Publish
    }
}
