namespace VELTATIA.TRS.Pub.ICH.Base.Interface
{
    /// <summary>
    /// Names of the ICH metadata items the publisher reads (product, substance, excipient, ...).
    /// </summary>
    public interface IMetadataVariable : Common.Core.Interface.IMetadataVariable
    {
    }
}
