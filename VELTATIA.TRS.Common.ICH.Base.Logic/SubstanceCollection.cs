/*
 * Holds an ordered list of substances where equal entries, judged by Equals, are kept once. Adding
 * a duplicate returns the stored entry instead, unless the stored one lacks a folder name and the
 * new one has it; then the new one takes its place. Add relies on Exists for this lookup.
 */
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
    public class SubstanceCollection
    {
        public virtual ISubstance Add(ISubstance substance)
        {
            var exist = Exists(substance);

            if (exist != null)
            {
                if (StringHelper.IsNullOrEmpty(exist.FolderName, true) && !StringHelper.IsNullOrEmpty(substance.FolderName, true))
                {
                    // The index is read before removal so that the replacement keeps the old
                    // entry's position in the order ToArray returns.
                    var i = _list.IndexOf(exist);

                    _list.Remove(exist);
                    _list.Insert(i, substance);

                    return substance;
                }

                return exist;
            }

            _list.Add(substance);
            return substance;
        }

        public virtual ISubstance[] ToArray()
        {
            return _list.ToArray();
        }

        public virtual ISubstance Exists(ISubstance substance)
        {
            // This is a linear scan that returns the first match, and the stored item's Equals
            // decides what counts as a match.
            foreach (var s in _list)
            {
                if (s.Equals(substance))
                    return s;
            }

            return null;
        }

        private readonly List<ISubstance> _list = new List<ISubstance>();
    }
}
