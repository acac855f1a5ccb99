namespace VELTATIA.TRS.Common.Data.Interface
{
    /// <summary> The number of a submission sequence (four digits, "0000"). </summary>
    public interface ISequenceNumber
    {
        bool IsValid { get; }
        int ToInt32();
        ISequenceNumber FromHRef(string href);
        bool Equals(ISequenceNumber sequence1, ISequenceNumber sequence2);
    }
}
