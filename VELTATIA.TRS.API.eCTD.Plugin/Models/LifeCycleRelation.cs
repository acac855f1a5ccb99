/*
 * Links a node to its lifecycle origin and the operation applied to it. It also keeps a sequence
 * number that is reachable only through a setter and getter method pair.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models;

public class LifeCycleRelation
{
    public long LifeCycleOrigin {
        get;
        set;
    }
    public long ID {
        get;
        set;
    }
    public string Operation {
        get;
        set;
    }
    /// <summary>
    /// Private, so code outside the class can reach it only through SetSequenceNumber and
    /// GetSequenceNumber.
    /// </summary>
    private int SequenceNumber {
        get;
        set;
    }

    public void SetSequenceNumber(int sequenceNumber)
    {
        SequenceNumber = sequenceNumber;
    }

    public int GetSequenceNumber()
    {
        return SequenceNumber;
    }
}
