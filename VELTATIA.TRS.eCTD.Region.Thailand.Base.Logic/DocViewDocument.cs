namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{

    /// <summary>
    /// Represents the abstract object to handle DocView Document general Business
    /// </summary>
    public class DocViewDocument : Core.Base.Logic.DocViewDocument
    {
        /// <summary>
        /// DocView handling for Thailand uses the core behaviour unchanged.
        /// </summary>
        public DocViewDocument()
            : base()
        {
        }
    }
}
