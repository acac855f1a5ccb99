namespace VELTATIA.TRS.Job.Logic
{
    using VELTATIA.TRS.Common.Data.Interface.Enums;

    using log4net;

    using global::Unity;

    /// <summary>
    /// A class that holds parameters to be passed to the JobHandler
    /// </summary>
    public class ValJobOptions : JobOptions
    {
        /// <summary>
        /// This logger is named after PubJobOptions, not ValJobOptions.
        /// </summary>
        private readonly ILog Log = LogManager.GetLogger(typeof(PubJobOptions));

        /// <summary>
        /// overriden from JobOption class
        /// </summary>
        protected override string Options
        {
            get
            {
                string productName = global::System.Enum.GetName(typeof(TrsProducts), TrsProducts.Validation);
                // The root element is named after the Validation product; the version here is 5.0,
                // while PubJobOptions uses 3.0.
                return $"<?xml version='1.0' encoding='utf-8' ?><{productName} version='5.0' />";
            }
        }

        [InjectionConstructor]
        public ValJobOptions() : this(null) { }

        /// <summary>
        /// Validation job options
        /// </summary>
        /// <param name="optionString">Option string</param>
        public ValJobOptions(string optionString) : base(optionString) { }
    }
}
