using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Job.Interface;



namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Interface specifying a Variable Handling object that can take a format string
    /// and return the output after the variables are evaluated.
    /// </summary>
    public interface IPubVariableEvaluator
    {
        #region Properties
        
        /// <summary>
        /// Regex that finds variables in a format string.
        /// </summary>
        string FormatStringRegex { get; }
        
        #endregion Properties

        #region Method Interface
        
        /// <summary>
        /// Evaluates with the page counter and job; pageNumber is the page being stamped.
        /// </summary>
        string EvaluateVariables(string formatString, IPageCounter counter, int pageNumber, IJob job, IPublication pub, ILogWriter logger);
        /// <summary>
        /// Simpler evaluation that uses only a node and a page number.
        /// </summary>
        string EvaluateVariables(string formatString, IPubNode node, int pageNumber);
        /// <summary>
        /// Evaluates output path variables for a job, publication and volume.
        /// </summary>
        string EvaluatePublicationOutputVariables(IJob job, string formatString, IPublication pub, IVolume vol);

        /// <summary>
        /// Evaluates only volume variables.
        /// </summary>
        string EvaluateVolumeVariables(string formatString, IVolume vol);

        /// <summary>
        /// Evaluates DMS variables, using the counter and logger.
        /// </summary>
        string EvaluateDmsVariables(string formatString, IVolume vol, IPageCounter counter, ILogWriter logger, IJob job);
        
        #endregion Method Interface
    }
}
