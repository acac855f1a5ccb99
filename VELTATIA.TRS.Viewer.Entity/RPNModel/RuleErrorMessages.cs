/*
 * Messages for failures in building, checking or evaluating rule expressions. INVALID_LOGIC and
 * INVALID_OPERATOR contain a {0} placeholder, and used without formatting they show the braces as
 * written.
 */
namespace VELTATIA.TRS.Viewer.Entity.RPNModel
{
    public static class RuleErrorMessages
    {
        public const string PARENETHESIS_ERROR = "A parentheses-balancing error has occurred.";

        public const string INVALID_RULE_EXPRESSION = "Invalid rule expression.";

        public const string INVALLID_EXPRESSION_FOR_OPEN_PARENTHESIS = "The expression didn't have open parenthesis";

        public const string INVALLID_EXPRESSION_FOR_CLOSE_PARENTHESIS = "The expression didn't have close parenthesis";

        /// <summary>
        /// {0} is a composite-format placeholder; string.Format(INVALID_LOGIC, "xor") gives "Logic
        /// xor was invalid.".
        /// </summary>
        public const string INVALID_LOGIC = "Logic {0} was invalid.";

        public const string INVALID_OPERATOR = "Operator {0} was invalid.";

        public const string INVALID_EXPRESSION = "Invalid expression.";

        public const string CANNOT_VALIDATE_TEMPLATE_RULE = "Cannot validate template rules";

        public const string EVALUATE_TEMPLATES_FOR_DOCUMENT_FAIL = "Evaluate templates for document fail.";
    }
    
}
