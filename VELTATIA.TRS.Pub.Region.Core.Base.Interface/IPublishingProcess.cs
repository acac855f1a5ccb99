using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    /// <summary>
    /// This interface defines properties required for execution of custom processing 
    /// for a publication.
    /// </summary>
    public interface IPublishingProcess
    {
        /// <summary>
        /// The name of this tool instance.
        /// </summary>
        string Name { get; set; }


        /// <summary>
        /// Dynamic object which contains a list of all parameters needed for this tool instance
        /// to be run. It must in a way that will  persist the parameters to the database.
        /// </summary>
        /// 
        object Parameters { get; }


        /// <summary>
        /// Determines whether or not this tool is enabled to be run when a publication is processed for output.
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// The return value indicating the result of a tool that is run.
        /// i.e. success, cancelled, failed, etc.
        /// </summary>
        CustomProcessReturnValue ReturnValue { get; set; }

        /// <summary>
        /// Gets or sets a value on how critical this tool is and if processing for the
        /// publication should stop.
        /// </summary>
        CustomProcessImportance Importance { get; set; }

        /// <summary>
        /// Gets or sets the the index for the tool which represents the current order in
        /// the list (maybe multiple) of tools.
        /// </summary>
        int Index { get; set; }
    }
}
