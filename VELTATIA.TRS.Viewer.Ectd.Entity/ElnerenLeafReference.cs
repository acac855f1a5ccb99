/*
 * Pairs one ELNEREN with related leaves. LeafObjects starts empty and ElnerenObject starts null,
 * and Submission.Leafs keys these pairs by string.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public class ElnerenLeafReference
    {
        public ElnerenLeafReference()
        {

        }

        public ELNEREN ElnerenObject { get; set; }
        public List<Leaf> LeafObjects { get; set; } = new List<Leaf>();
    }
}
