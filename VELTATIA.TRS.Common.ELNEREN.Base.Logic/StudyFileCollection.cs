/*
 * A typed list of concrete StudyFile objects built on CollectionBase, so IStudyFile values need a
 * cast before they can be added. IndexOf, Contains and Remove use list equality, which for
 * StudyFile is reference identity because StudyFile does not override Equals.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Logic
{
    public class StudyFileCollection : CollectionBase
    {
        public StudyFile this[int index]
        {
            get { return (StudyFile)List[index]; }
            set { List[index] = value; }
        }

        public int Add(StudyFile value)
        {
            return (List.Add(value));
        }

        public int IndexOf(StudyFile value)
        {
            return (List.IndexOf(value));
        }

        public void Insert(int index, StudyFile value)
        {
            List.Insert(index, value);
        }

        public void Remove(StudyFile value)
        {
            List.Remove(value);
        }

        public bool Contains(StudyFile value)
        {
            return List.Contains(value);
        }
    }
}
