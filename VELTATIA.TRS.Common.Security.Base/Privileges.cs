/*
 * Holds privileges as bits of one long, together with an enum type whose members name the bits.
 * GetPrivilege and SetPrivilege test and change bits, and SetPrivilege marks the set dirty. Keys
 * and HasPrivilege read the enum members through a per-instance cache. The other methods work on
 * sets or raw values passed in: they join flag words by OR or AND, compare them, add implied bits
 * and name single bits. The lock flag is only stored here and carried into joined results.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity;

namespace VELTATIA.TRS.Common.Security.Base
{
    /// <summary>
    /// Set of privileges stored as bit flags.
    /// </summary>
    [Serializable]
    public class Privileges : IPrivileges, IDisposable
    {
        bool _dirty;
        bool _locked;
        readonly ILog _log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Builds each enum type's member list once and reuses it from _enumValues; a null type
        /// gives a new empty list. Values are unboxed as long, so an enum with any other underlying
        /// type throws InvalidCastException.
        /// </summary>
        internal List<Object> GetEnumValues(Type type)
        {
            if (type == null)
            {
                return new List<Object>();
            }
            else
            {
                if (!_enumValues.ContainsKey(type))
                {
                    List<Object> values = new List<object>();
                    foreach (long value in Enum.GetValues(type))
                    {
                        Object t = Enum.ToObject(type, value);
                        values.Add(t);
                    }
                    _enumValues[type] = values;
                }
                return _enumValues[type];
            }
        }

        #region IPrivileges メンバ

        public bool IsDirty
        {
            get
            {
                return _dirty;
            }
            set
            {
                _dirty = value;
            }
        }

        public bool IsLocked
        {
            get { return _locked; }
            set { _locked = value; }
        }

        #endregion

        #region dictionary enum values
        private Dictionary<Type, List<Object>> _enumValues = new Dictionary<Type, List<object>>();
        #endregion

        Type _type = null;
        long _privilege = 0;

        [InjectionConstructor()]
        public Privileges()
        {
        }

        public Privileges(Type type)
            : this(type, 0)
        {
        }

        public Privileges(Type type, long privilege)
        {
            _type = type;
            _privilege = privilege;
        }

        #region IPrivileges メンバ

        public bool HasPrivilege(Object key)
        {
            // Contains uses Equals on boxed values, so the key must be a value of the same enum
            // type; a plain long of equal value does not match.
            return GetEnumValues(_type).Contains(key);
        }

        public bool GetPrivilege(Object key)
        {
            if (key == null)
                return false;
            // A key that is not a boxed long or long-based enum fails the unbox, which is logged
            // and read as not granted. Example: flags 6 and key 4 give 6 & 4 = 4, so the result is
            // true.
            try
            {
                // check if the value is stored as long
                return (_privilege & (long)key) > 0;
            }
            catch (Exception ex)
            {
                _log.Error("GetPrivilege", ex);
                return false;
            }
        }

        public void SetPrivilege(Object key, bool privilege)
        {
            if (key == null)
                return;
            // Setting ORs the key's bits in and clearing ANDs with their complement, e.g. flags 7
            // with key 2 cleared gives 7 & ~2 = 5. A null key or failed cast leaves both the flags
            // and the dirty state unchanged.
            try
            {
                // check if the value is stored as long
                if (privilege)
                    _privilege |= (long)key;
                else
                    _privilege &= ~(long)key;

                _dirty = true;
            }
            catch (Exception ex)
            {
                _log.Error("SetPrivilege", ex);
            }
        }

        public IEnumerable<Object> Keys
        {
            get
            {
                return GetEnumValues(_type);
            }
        }

        /// <summary>
        /// Returns the whole flag word; the type argument is not used.
        /// </summary>
        public long GetPrivilegeFlag(Type type)
        {
            return _privilege;
        }


        #endregion

        public IPrivileges LoadPrivileges(Type type, long privilege)
        {
            return new Privileges(type, privilege);
        }

        /// <summary>
        /// The result holds the OR of both flag words and is locked when either input is locked;
        /// neither input may be null.
        /// </summary>
        public IPrivileges CombinePrivilege(Type type, IPrivileges priv1, IPrivileges priv2)
        {
            IPrivileges priv = new Privileges(type, priv1.GetPrivilegeFlag(type) | priv2.GetPrivilegeFlag(type));
            if (priv1.IsLocked || priv2.IsLocked)
                priv.IsLocked = true;
            else
                priv.IsLocked = false;
            return priv;
        }

        /// <summary>
        /// Two nulls compare equal and one null does not; otherwise only the flag words are
        /// compared, not the lock state.
        /// </summary>
        public bool Equals(Type type, IPrivileges priv1, IPrivileges priv2)
        {
            if (priv1 == null || priv2 == null)
            {
                return priv1 == priv2;
            }
            return priv1.GetPrivilegeFlag(type) == priv2.GetPrivilegeFlag(type);
        }

        public AccessPrivileges GetModulePrivEnum(Modules module, AccessPrivileges first)
        {
            Type pType = typeof(AccessPrivileges);
            // The member name is the module name followed by first's name without its first two
            // characters; Enum.Parse throws ArgumentException if no member has that name.
            String str = module.ToString() + first.ToString().Substring(2);
            Object privilege = Enum.Parse(pType, str);
            return (AccessPrivileges)privilege;
        }

        /// <summary>
        /// Adds the privileges implied by the ones that are set.
        /// </summary>
        public long PurifyPrivilege(Object priv)
        {
            if (priv == null || priv == DBNull.Value)
            {
                return 0;
            }

            // Each check sees the bits added by earlier ones, so the order makes the implications
            // cascade: 4 becomes 4|2 = 6 and then 6|1 = 7.
            Int64 privilege = Convert.ToInt64(priv);
            if ((privilege & 4L) > 0)
            {
                privilege |= 2L;
            }
            if ((privilege & 2L) > 0)
            {
                privilege |= 1L;
            }

            // Among the bits GetStringFromPrivilege names, Delete (49) adds Modify (50), which
            // adds Publish (51), which adds Read (48). Bit 49 alone therefore ends with bits 48 to
            // 51 set.
            if ((privilege & (1L << 49)) > 0)
            {
                privilege |= 1L << 50;
            }

            if ((privilege & (1L << 50)) > 0)
            {
                privilege |= 1L << 51;
            }

            if ((privilege & (1L << 51)) > 0)
            {
                privilege |= 1L << 48;
            }
            
            return privilege;
        }

        /// <summary>
        /// Adds implied bits in cascading order: 50 adds 49 and then 48, 53 adds 52, and 41 adds
        /// 32. Bit 62 adds both 61 and 60 directly because the check on 61 has already run.
        /// </summary>
        public long PurifyAdminPrivilege(Object priv)
        {
            if (priv == null || priv == DBNull.Value)
            {
                return 0;
            }

            Int64 privilege = Convert.ToInt64(priv);

            if ((privilege & (1L << 50)) > 0)
            {
                privilege |= 1L << 49;
            }
            if ((privilege & (1L << 49)) > 0)
            {
                privilege |= 1L << 48;
            }
            if ((privilege & (1L << 53)) > 0)
            {
                privilege |= 1L << 52;
            }
            if ((privilege & (1L << 41)) > 0)
            {
                privilege |= 1L << 32;
            }
            if ((privilege & (1L << 61)) > 0)
            {
                privilege |= 1L << 60;
            }
            if ((privilege & (1L << 62)) > 0)
            {
                privilege |= 1L << 60;
                privilege |= 1L << 61;
            }
            if ((privilege & 1024L) > 0)
            {
                privilege |= 1024L;
            }
            return privilege;
        }

        public bool IsNonePrivilege(IPrivileges priv, String read, String write, String delete)
        {

            // A name that FindKey cannot resolve yields a null key, which GetPrivilege in this
            // class reads as false, so unknown names count as not granted.
            if (!priv.GetPrivilege(FindKey(priv, read)) &&
                    !priv.GetPrivilege(FindKey(priv, write)) &&
                    !priv.GetPrivilege(FindKey(priv, delete)))
            {
                return true;
            }
            return false;
        }

        private static Object FindKey(IPrivileges priv, String name)
        {
            // Only a Privileges instance exposes its enum type; any other IPrivileges, a null name
            // or a name not defined in the enum gives null.
            Type type = (priv as Privileges)?._type;
            return type != null && name != null && Enum.IsDefined(type, name) ? Enum.Parse(type, name) : null;
        }

        /// <summary>
        /// ANDs the two AccessPrivileges words, keeping only the bits both sets share; the result
        /// is locked if either input is locked.
        /// </summary>
        public IPrivileges GetMinimumPrivileges(IPrivileges priv1, IPrivileges priv2)
        {
            if (priv1 == null || priv2 == null)
            {
                return null;
            }

            IPrivileges priv = LoadPrivileges(typeof(AccessPrivileges), priv1.GetPrivilegeFlag(typeof(AccessPrivileges)) & priv2.GetPrivilegeFlag(typeof(AccessPrivileges)));

            if (priv1.IsLocked || priv2.IsLocked)
            {
                priv.IsLocked = true;
            }
            else
            {
                priv.IsLocked = false;
            }
            return priv;
        }

        public String GetStringFromPrivilege(AccessPrivileges priv)
        {
            // Only the single bits 48 to 51 get fixed names; any other value, including a
            // combination of bits, falls back to the enum's ToString.
            switch ((long)priv)
            {
                case 1L << 48:
                    return "Read";
                case 1L << 49:
                    return "Delete";
                case 1L << 50:
                    return "Modify";
                case 1L << 51:
                    return "Publish";
            }
            return priv.ToString();
        }

        #region IDisposable インターフェイスに対するパターン実装 メンバ

        /// <summary>
        /// Drops only the enum cache; the flags stay readable, but Keys and HasPrivilege then throw
        /// for a non-null type.
        /// </summary>
        public virtual void Dispose()
        {
            _enumValues = null;
        }

        #endregion
    }
}
