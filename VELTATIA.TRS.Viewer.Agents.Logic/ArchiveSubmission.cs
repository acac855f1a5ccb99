/*
 * Lists the sequence numbers missing between the lowest and highest entries of a list of numeric
 * sequence strings, each as a four-digit zero-padded string.
 */
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    public class ArchiveSubmission
    {
        public static List<string> GetDragmentSubmissionList(List<string> sequenceList)
        {
            List<string> missingSequence = new List<string>();
            List<int> intSequenceList = sequenceList.Select(s => int.Parse(s)).OrderBy(i => i).ToList<int>();
            int max = intSequenceList.Max(s => s);
            // Example: {"0001","0004"} sorts to [1,4]; from 1 it adds "0002" and "0003", and from
            // 4 it breaks at max, so two gaps are returned.
            for (int x = 0; x < intSequenceList.Count(); x++)
            {
                int y = intSequenceList[x];
                while (intSequenceList.Any(n => (y + 1) == n) == false)
                {
                    if (y >= max)
                        break;
                    missingSequence.Add((y + 1).ToString("0000"));
                    y++;
                }
            }
            return missingSequence;
        }
    }
}
