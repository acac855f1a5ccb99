/*
 * Pairs a leaf with its sequence number, leaf ID and a validity flag.
 */
using VELTATIA.TRS.eCTD.Core.Interface.Agents;

public class ModifiedFileInfomation
{
    public bool IsValid = false;
    public ILeaf Leaf = null;
    public string SequenceNo = null;
    public string LeafID = null;
}
