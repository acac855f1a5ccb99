/*
 * Defines a variable whose value is a fixed run of four spaces, whatever the publication or page.
 * It is flagged for volume naming and output paths. Definitions lazily creates an empty
 * collection, since there is nothing to format.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.Collections;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    public class PubVariableTAB : PubVariable
    {
        #region Constructor

        public PubVariableTAB()
        { 
        }

        #endregion

        #region Properties

        public override CollectionBase Definitions
        {
            // Created on first read via null-coalescing assignment and cached.
            get { return (_definitions ?? 
                    (_definitions = 
                    new VariableDefinitionCollection(this))); 
            }
        }

        public override string Identifier
        {
            get { return "TAB"; }
        }

        public override string LongTitle
        {
            get { return "Tab"; }
        }

        public override bool IsVolumeNamingVariable
        {
            get { return true; }
        }

        public override bool IsOutputPathVariable
        {
            get { return true; }
        }

        /// <summary>
        /// TAB is never a DMS variable because
        /// why would you want it to be? This is a
        /// structural variable.
        /// </summary>
        public override bool IsDmsVariable
        {
            get { return false; }
        }

        #endregion

        #region Eval

        /// <summary>
        /// Takes no parameters and cannot fail, so unlike the other variables it has no error
        /// handling and never returns the no-value stamp.
        /// </summary>
        [PubVariableEvaluationMethod]
        private string Eval()
        {
            return "    ";
        }

        #endregion
    }
}
