using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Utility.Helper.XptHelper
{
    /// <summary>
    /// One dataset of a SAS transport (XPT) file: its name, label, variable names and
    /// observations (rows).
    /// </summary>
    public class XptData
    {
        public XptData()
        {
            Variables = new List<string>();
            Observations = new List<Observation>();
        }

        public string Name { get; set; }

        public string Label { get; set; }

        /// <summary>
        ///     The variable (column) names, in file order; a cell's Column indexes this list.
        /// </summary>
        public List<string> Variables { get; set; }

        public List<Observation> Observations { get; set; }

        public void AddObservation(Observation observation)
        {
            observation.Parent = this;
            Observations.Add(observation);
        }
    }
}
