/*
 * Column-break variable with the tag "CB": it has an empty definition collection, reports itself
 * as neither a cross-reference, bookmark nor DMS variable, and evaluates to a fixed pipe
 * character.
 */
using System;
using VELTATIA.TRS.Common.Core.Logic;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    public class PubVariableCB : PubVariable
    {
        public PubVariableCB() { }
        public override System.Collections.CollectionBase Definitions
        {
            get
            {
                if (_definitions == null)
                {
                    _definitions = new VariableDefinitionCollection(this);
                }
                return _definitions;
            }
        }   
        public override string Identifier
        {
            get { return "CB"; }
        }
        public override string LongTitle
        {
            get { return "Column Break"; }
        }
        public override bool IsCrossReferenceVariable
        {
            get { return false; }
        }
        public override bool IsDocumentBookmarkVariable
        {
            get { return false; }
        }

        public override bool IsDmsVariable
        {
            get { return false; }
        }

        /// <summary>
        /// Takes no arguments and, unlike the evaluators of the other variables here, has no
        /// PubVariableEvaluationMethod attribute; it always returns "|".
        /// </summary>
        public String Eval()
        {
            return "|";
        }
    }
}
