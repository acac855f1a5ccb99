/*
 * Parses label strings separated by ";" or "," into labels: a part in version number format
 * becomes an ImplicitLabel and every other part a SymbolicLabel. It also compares, filters and
 * joins label arrays. A label array counts as empty when it is null, has no elements or holds only
 * null or blank labels, and the comparison methods settle the empty cases first. Equals and the
 * array form of Contains compare values exactly, while Contains with a single label uses
 * StringHelper.Equals.
 */
using System.Collections;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.Core.Logic.Helper 
{
    public class LabelHelper 
    {
        /// <summary>
        /// Ready-made symbolic labels for the "CURRENT" and "LATEST" values, built per instance.
        /// </summary>
        public readonly SymbolicLabel Current;
        public readonly SymbolicLabel Latest;

        public LabelHelper() 
        {
            Current = new SymbolicLabel { Value = "CURRENT" };
            Latest  = new SymbolicLabel { Value = "LATEST" };
        }

        public Label[] Parse(string value1) 
        {
            var labelEntities = new ArrayList();

            if (!StringHelper.IsNullOrEmpty(value1, true)) 
            {
                var split = value1.Split(new[] { ';', ',' });
                foreach (var value in split) 
                {
                    // Empty parts, as in "a;;b", are skipped; each kept part is trimmed, and input
                    // order is preserved.
                    if (StringHelper.IsNullOrEmpty(value, true)) 
                    {
                        continue;
                    }

                    var value2 = value.Trim();

                    // VersionNumberHelper decides the kind, so a part it accepts becomes an
                    // ImplicitLabel.
                    if (new VersionNumberHelper().IsVersionNumberFormat(value2)) 
                    {
                        labelEntities.Add(new ImplicitLabel { Value = value2});
                    }
                    else 
                    {
                        labelEntities.Add(new SymbolicLabel { Value = value2 });
                    }
                }
            }
            return (Label[])labelEntities.ToArray(typeof(Label));
        }

        public bool Equals(Label[] labels1, Label[] labels2) 
        {
            var isNullOrEmpty1 = IsNullOrEmpty(labels1);
            var isNullOrEmpty2 = IsNullOrEmpty(labels2);

            if (isNullOrEmpty1 != isNullOrEmpty2) 
            {
                return false;
            }

            if (isNullOrEmpty1) 
            {
                return true;
            }
            // Lengths compare the raw arrays, so blank entries still count.
            if (labels1.Length != labels2.Length) 
            {
                return false;
            }

            // This is a multiset check: each list loses one occurrence per value of the other
            // array, so order is ignored but duplicates and case matter. For ["a","a"] against
            // ["a","b"], list2 ends as ["b"] and list1 as ["a"], so the result is false.
            var list1 = new ArrayList();
            var list2 = new ArrayList();
            labels1.ForEach(l => list1.Add(l.Value));
            labels2.ForEach(l => list2.Add(l.Value));
            labels1.ForEach(l => list2.Remove(l.Value));
            labels2.ForEach(l => list1.Remove(l.Value));
            return list1.Count == 0 && list2.Count == 0;
        }

        public bool Equals(Label[] labels1, string labels2) 
        {
            return Equals(labels1, Parse(labels2));
        }

        public string ToString(Label[] labels) 
        {
            var valueStrings = new ArrayList();
            if (labels != null) 
            {
                foreach (var label in labels) 
                {
                    valueStrings.Add(label.Value);
                }
            }
            // Values are joined with "," and no spaces, a form Parse reads back.
            return string.Join(",", (string[])valueStrings.ToArray(typeof(string)));
        }

        public bool IsNullOrEmpty(Label[] labels) 
        {
            if (labels == null || labels.Length == 0) 
            {
                return true;
            }

            foreach (var label in labels) 
            {
                if (label != null && !StringHelper.IsNullOrEmpty(label.Value, true)) 
                {
                    return false;
                }
            }
            return true;
        }

        public ImplicitLabel GetImplicitLabel(string value) 
        {
            return GetImplicitLabel(Parse(value));
        }

        /// <summary>
        /// Returns the first ImplicitLabel in the array, or null when there is none or the array
        /// counts as empty.
        /// </summary>
        public ImplicitLabel GetImplicitLabel(Label[] labels) 
        {
            if (!IsNullOrEmpty(labels)) 
            {
                foreach (var label in labels) 
                {
                    var vl = label as ImplicitLabel;
                    if (vl != null) 
                    {
                        return vl;
                    }
                }
            }
            return null;
        }

        public SymbolicLabel[] GetSymbolicLabels(Label[] labels) 
        {
            var list = new ArrayList();

            if (!IsNullOrEmpty(labels)) 
            {
                foreach (var label in labels) 
                {
                    var vl = label as SymbolicLabel;
                    if (vl != null) 
                    {
                        list.Add(vl);
                    }
                }
            }

            // Returns an empty array rather than null when nothing matches.
            return (SymbolicLabel[])list.ToArray(typeof(SymbolicLabel));
        }

        public bool Contains(string value, Label label) 
        {
            return Contains(Parse(value), label);
        }

        public bool Contains(Label[] labels, Label label) 
        {
            if (IsNullOrEmpty(labels)) 
            {
                return false;
            }

            foreach (var lb in labels) 
            {
                // Matching uses StringHelper.Equals with all three flags set, unlike the exact
                // matching of the array overload below.
                if (StringHelper.Equals(lb.Value, label.Value, true, true, true)) 
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when every value in labels also occurs in target, duplicates not counted, e.g.
        /// target "a,b" contains "b". Both empty gives true, and only one empty gives false.
        /// </summary>
        public bool Contains(Label[] target, Label[] labels) 
        {
            var targetIsNullOrEmpty = IsNullOrEmpty(target);
            var labelsIsNullOrEmpty = IsNullOrEmpty(labels);

            if (targetIsNullOrEmpty != labelsIsNullOrEmpty) {
                return false;
            }

            if (targetIsNullOrEmpty) {
                return true;
            }

            var list = new ArrayList();
            foreach (var label in target) {
                list.Add(label.Value);
            }

            foreach (var label in labels) {
                if (!list.Contains(label.Value)) {
                    return false;
                }
            }
            return true;
        }
    }
}
