using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Pub.Main.Interface;

namespace VELTATIA.TRS.Pub.Framework.Interface
{
    /// <summary>
    /// The submissions of successive submissions, in the order added; items and enumeration are
    /// typed, so callers read the application and submission of each entry without a cast.
    /// </summary>
    public class SubmissionInfoCollection : ArrayList
    {
        public new ISubmissionInfo this[int index]
        {
            get { return (ISubmissionInfo)base[index]; }
            set { base[index] = value; }
        }

        public new IEnumerator<ISubmissionInfo> GetEnumerator()
        {
            IEnumerator items = base.GetEnumerator();
            while (items.MoveNext())
                yield return (ISubmissionInfo)items.Current;
        }
    }
}
