// Stand-in for Enterprise Library Validation (Microsoft.Practices.EnterpriseLibrary.Validation), which is
// not served here. The viewer entities only carry its validator attributes as declarations; nothing in
// the program runs a validation, so the attributes hold their settings and validate nothing.
using System;

namespace Microsoft.Practices.EnterpriseLibrary.Validation.Validators
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public abstract class ValueValidatorAttribute : Attribute
    {
        public string MessageTemplate { get; set; }

        public string Ruleset { get; set; }
    }
}
