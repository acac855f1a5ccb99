/*
 * Maps an action's subtype string to the Values enum. Any null, missing or unmatched subtype
 * becomes Values.Unknown.
 */
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Pdf;
using System;

namespace VELTATIA.TRS.eCTD.Core.Base.Pdf
{
    public class ActionType
    {
        private readonly IAction _action = null;
        private readonly Values _value = Values.Unknown;

        public ActionType(IAction action)
        {
            this._action = action;
            string subType = _action == null ? null : _action.SubType;
            // Enum.IsDefined needs an exact, case-sensitive name, so a subtype only maps when its
            // spelling matches an enum member.
            if (subType != null && Enum.IsDefined(typeof(Values), subType))
                _value = (Values)Enum.Parse(typeof(Values), subType, true);
        }

        public bool IsValid { get { return _value != Values.Unknown; } }

        public Values Value { get { return _value; } }

        public override string ToString()
        {
            // Falls back to the raw subtype text when it was not recognised.
            return IsValid ? Value.ToString() : (_action == null ? null : _action.SubType);
        }
    }
}
