/*
 * Strongly typed list of VlmEctdSubmission objects built on CollectionBase. Every member forwards
 * to the inner List, so items stay in insertion order. IndexOf, Contains and Remove rely on the
 * submissions' own Equals. Reads by position cast the stored object back to VlmEctdSubmission.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using System;
using System.Collections;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    public class EctdSubmissionCollection : System.Collections.CollectionBase
    {
        public VlmEctdSubmission this[int index]
        {
            get
            {
                return ((VlmEctdSubmission)List[index]);
            }
            set
            {
                List[index] = value;
            }
        }

        public int Add(VlmEctdSubmission value)
        {
            return (List.Add(value));
        }

        public int IndexOf(VlmEctdSubmission value)
        {
            return (List.IndexOf(value));
        }

        /// <summary>
        /// Returns null instead of throwing when the collection is empty; GetLast behaves the same
        /// way.
        /// </summary>
        public VlmEctdSubmission GetFirst()
        {
            if (Count > 0)
                return this[0];
            else
                return null;
        }

        public VlmEctdSubmission GetLast()
        {
            if (Count > 0)
                return this[Count - 1];
            else
                return null;
        }

        /// <summary>
        /// Linear scan in list order that returns the first submission with a matching ID, or null
        /// when none matches. If several submissions share an ID, only the earliest is ever
        /// returned.
        /// </summary>
        public VlmEctdSubmission GetSubmission(long submissionID)
        {
            foreach (VlmEctdSubmission submission in this.List)
            {
                if (submission.ID == submissionID)
                    return submission;
            }
            return null;
        }

        public void Insert(int index, VlmEctdSubmission value)
        {
            List.Insert(index, value);
        }

        public void Remove(VlmEctdSubmission value)
        {
            List.Remove(value);
        }

        public bool Contains(VlmEctdSubmission value)
        {
            return (List.Contains(value));
        }
    }

}
