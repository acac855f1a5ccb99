/*
 * Holds an ordered list of AbstractValidator rules and runs them all on Validate, collecting the
 * message of each rule that fails. Subclasses register rules through AddRule, usually in their
 * constructor.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Administration.Logic.Security
{
    public abstract class Validations
    {
        #region Private Member Variables

        private List<AbstractValidator> _businessRules = new List<AbstractValidator>();
        private List<string> _validationErrors = new List<string>();
        #endregion

        #region Public Member Variables

        /// <summary>
        /// The live list is returned, so callers that add to it change what they see until the next
        /// Validate clears it.
        /// </summary>
        public List<string> ValidationErrors
        {
            get { return _validationErrors; }
        }
        #endregion
        /// <summary>
        /// AddRule
        /// </summary>
        /// <param name="rule"></param>
        protected void AddRule(AbstractValidator rule)
        {
            _businessRules.Add(rule);
        }

        protected void ClearRules()
        {
            _businessRules.Clear();
        }
        /// <summary>
        /// Validate
        /// </summary>
        /// <returns></returns>
        public bool Validate()
        {
            bool validated = true;
            // Errors from an earlier run are cleared, so the list only ever reflects the latest
            // call.
            _validationErrors.Clear();

            foreach (AbstractValidator rule in _businessRules)
            {
                // Rules whose ObjectValue is null or empty are skipped, so an empty value passes
                // every rule.
                if (!string.IsNullOrEmpty(rule.ObjectValue))
                {
                    // Every rule runs even after a failure, so all failing messages are collected,
                    // not just the first.
                    if (!rule.Validate(rule.ObjectValue))
                    {
                        validated = false;
                        _validationErrors.Add(rule.ErrorMessage);
                    }
                }
            }
            return validated;
        }
    }
}
