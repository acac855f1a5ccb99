using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Entity.RPNModel
{
    /// <summary>
    /// Operator Stack Entry.
    /// </summary>
    public class OperatorInStack
    {  
        /// <summary>
        /// Operator
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// Precedence
        /// </summary>
        public int Precedence { get; set; }
    }

    /// <summary>
    /// Rpn Token.
    /// </summary>
    public class RpnToken
    {
        /// <summary>
        /// Rpn Token.
        /// </summary>
        private TokenType _tokenType;

        /// <summary>
        /// Rpn Token Property.
        /// </summary>
        private Property _fieldProperty;

        /// <summary>
        /// Rpn Token Property.
        /// </summary>
        private LogicOperatorType _operatorType;

        /// <summary>
        /// Rpn Token Property.
        /// </summary>
        private EqualityOperator _equalityOperator;

        /// <summary>
        /// RpnToken Property.
        /// </summary>
        /// <param name="fieldProperty">Field Property</param>
        /// <param name="equalityOperator">Equality Operator</param>
        public RpnToken(Property fieldProperty, EqualityOperator equalityOperator)
        {
            // Property tokens leave Operator at the enum's default value.
            this.TokenType = TokenType.Property;
            this.Property = fieldProperty;
            this.EqualityOperator = equalityOperator;
        }

        /// <summary>
        /// RpnToken Property.
        /// </summary>
        /// <param name="operatorType">Operator Type</param>
        public RpnToken(LogicOperatorType operatorType)
        {
            // Operator tokens leave Property null and EqualityOperator at its default, so check
            // TokenType before reading them.
            this.TokenType = TokenType.Operator;
            this.Operator = operatorType;
        }

        /// <summary>
        /// Token Type.
        /// </summary>
        public TokenType TokenType { get { return this._tokenType; } set { this._tokenType = value; } }

        /// <summary>
        /// Attribute.
        /// </summary>
        public Property Property { get { return this._fieldProperty; } set { this._fieldProperty = value; } }

        /// <summary>
        /// Operator.
        /// </summary>
        public LogicOperatorType Operator { get { return this._operatorType; } set { this._operatorType = value; } }

        /// <summary>
        /// Equality Operator.
        /// </summary>
        public EqualityOperator EqualityOperator { get { return this._equalityOperator; } set { this._equalityOperator = value; } }
    }

    /// <summary>
    /// Term.
    /// </summary>
    public class Term
    {
        /// <summary>
        /// Term Type.
        /// </summary>
        private TermType _type;

        /// <summary>
        /// Term Param.
        /// </summary>
        private string _param;

        /// <summary>
        /// Term.
        /// </summary>
        /// <param name="t">Term type.</param>
        /// <param name="p">Parameter.</param>
        public Term(TermType t, string p)
        {
            // A term type paired with a string parameter. The parameter is not validated and may
            // be null.
            this.TermType = t;
            this.Param = p;
        }

        /// <summary>
        /// Param property.
        /// </summary>
        public string Param { get { return this._param; } set { this._param = value; } }

        /// <summary>
        /// Term type.
        /// </summary>
        public TermType TermType { get { return this._type; } set { this._type = value; } }
    }
}
