/*
 * Parses label strings and compares, joins, filters and searches label collections by Value. Each
 * piece of a string becomes an ImplicitLabel when VersionNumberHelper accepts it as a version
 * number, and a SymbolicLabel otherwise. Every emptiness check goes through IsNullOrEmpty. That
 * method treats a collection as empty when it is null, has no items, or every label is null or has
 * an empty Value. Current and Latest are fixed symbolic labels that each instance creates.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.Utilities
{
	public class LabelUtils
	{

		public readonly SymbolicLabel Current;
		public readonly SymbolicLabel Latest;

		public LabelUtils()
		{
			Current = new SymbolicLabel
					  {
						  Value = "CURRENT"
					  };
			Latest = new SymbolicLabel
					 {
						 Value = "LATEST"
					 };
		}

		public IEnumerable<Label> Parse(string value1)
		{
			List<Label> result = new List<Label>();
			if (!StringHelper.IsNullOrEmpty(value1))
			{
				// For "a; b,,c" the split gives "a", " b", "" and "c". The empty piece is skipped
				// and the rest are trimmed.
				var labels = value1.Split(';', ',');
				foreach (string l in labels)
				{
					if (StringHelper.IsNullOrEmpty(l))
						continue;

					string ul = l.Trim();
					if (new VersionNumberHelper().IsVersionNumberFormat(ul))
						result.Add(new ImplicitLabel
								   {
									   Value = ul
								   });
					else
						result.Add(new SymbolicLabel
								   {
									   Value = ul
								   });
				}
			}
			return result;
		}

		public bool Equals(IEnumerable<Label> labels1, IEnumerable<Label> labels2)
		{
			var isNullOrEmpty1 = IsNullOrEmpty(labels1);
			var isNullOrEmpty2 = IsNullOrEmpty(labels2);
			if (isNullOrEmpty1 != isNullOrEmpty2)
			{
				return false;
			}
			else if (isNullOrEmpty1)
			{
				return true;
			}
			else if (labels1.Count() != labels2.Count())
			{
				return false;
			}
			else
			{
				// This is a multiset check, because each Remove drops only the first match. For
				// {A,A,B} against {A,B,B} the counts match, but [B] is left in nlabels2, so the
				// result is false.
				var nlabels1 = new ArrayList();
				var nlabels2 = new ArrayList();
				foreach (var l in labels1)
				{
					nlabels1.Add(l.Value);
				}
				foreach (var l in labels2)
				{
					nlabels2.Add(l.Value);
				}
				foreach (var l in labels1)
				{
					nlabels2.Remove(l.Value);
				}
				foreach (var l in labels2)
				{
					nlabels1.Remove(l.Value);
				}
				return nlabels1.Count == 0 && nlabels2.Count == 0;

			}
		}

		public bool Equals(IEnumerable<Label> labels1, string labels2)
		{
			return Equals(labels1, Parse(labels2));
		}

		public string ToString(IEnumerable<Label> labels)
		{
			ArrayList lbls = new ArrayList();
			if (labels != null)
			{
				foreach (var l in labels)
				{
					lbls.Add(l.Value);
				}
			}
			// Values are joined with "," and no space, a separator that Parse splits on again.
			return string.Join(",", (string[])lbls.ToArray(typeof(string)));
		}

		public bool IsNullOrEmpty(IEnumerable<Label> labels)
		{
			if (labels == null || labels.Count() == 0)
			{
				return true;
			}
			else
			{
				foreach (var l in labels)
				{
					if (l != null && !StringHelper.IsNullOrEmpty(l.Value))
					{
						return false;
					}
				}
				return true;
			}
		}

		public ImplicitLabel GetImplicitLabel(string value)
		{
			return GetImplicitLabel(Parse(value));
		}

		public ImplicitLabel GetImplicitLabel(IEnumerable<Label> labels)
		{
			// Returns the first ImplicitLabel found, or null when there is none.
			if (!IsNullOrEmpty(labels))
			{
				foreach (var l in labels)
				{
					var il = l as ImplicitLabel;
					if (il != null)
					{
						return il;
					}
				}
			}
			return null;
		}

		public IEnumerable<SymbolicLabel> GetSymbolicLabels(IEnumerable<Label> labels)
		{
			var result = new List<SymbolicLabel>();
			if (!IsNullOrEmpty(labels))
			{
				foreach (var l in labels)
				{
					var sl = l as SymbolicLabel;
					if (sl != null)
					{
						result.Add(sl);
					}
				}
			}
			return result;
		}

		public bool Contains(string value, Label label)
		{
			return Contains(Parse(value), label);
		}

		public bool Contains(IEnumerable<Label> labels, Label label)
		{
			if (IsNullOrEmpty(labels))
			{
				return false;
			}
			else
			{
				foreach (var l in labels)
				{
					// This uses StringHelper.Equals, while the list overload below uses plain
					// List<string>.Contains.
					if (StringHelper.Equals(l.Value, label.Value, true, true, true))
					{
						return true;
					}
				}
				return false;
			}

		}

		/// <summary>
		/// Subset test: true when every Value in labels is also in target. For target {A,B} and
		/// labels {B} the result is true. If both are empty it is true, and if only one is empty it
		/// is false.
		/// </summary>
		public bool Contains(IEnumerable<Label> target, IEnumerable<Label> labels)
		{
			var targetIsNullOrEmpty = IsNullOrEmpty(target);
			var labelsIsNullOrEmpty = IsNullOrEmpty(labels);
			if (targetIsNullOrEmpty != labelsIsNullOrEmpty)
			{
				return false;
			}
			else if (targetIsNullOrEmpty)
			{
				return true;
			}
			else
			{
				var targetl = new List<string>();
				foreach (var l in target)
				{
					targetl.Add(l.Value);
				}
				foreach (var l in labels)
				{
					// List<string>.Contains uses default string equality, which is case-sensitive.
					if (!targetl.Contains(l.Value)) {
						return false;
					}
				}
				return true;
			}
		}
	}
}
