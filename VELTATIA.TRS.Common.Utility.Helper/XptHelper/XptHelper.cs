using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Utility.Helper.XptHelper
{
    /// <summary>
    /// One value in an observation, tied to its column by index rather than by its place in the
    /// list.
    /// </summary>
    public class Cell
    {
        /// <summary>
        ///     The index of the column that contains this cell's value.
        /// </summary>
        public Int32 Column { get; set; }

        /// <summary>
        ///     The value of this cell.
        /// </summary>
        public object Value { get; set; }
    }

    /// <summary>
    /// One row of a dataset, where Row is its index and Cells holds the values read for it.
    /// </summary>
    public class Observation
    {
        public Observation()
        {
            // Cells starts as an empty list rather than null, so cells can be added without a
            // check.
            Cells = new List<Cell>();
        }

        /// <summary>
        ///     The index of this observation (row).
        /// </summary>
        public Int32 Row { get; set; }

        /// <summary>
        ///     This columns collection contains the <see cref="Cell" /> objects 
        ///     for this observation (row).
        /// </summary>
        public List<Cell> Cells { get; set; }

        /// <summary>
        ///     The <see cref="XptData" /> object to which this observation belongs.
        /// </summary>
        internal XptData Parent { get; set; }
    }
}
