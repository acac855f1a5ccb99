using VELTATIA.TRS.Common.PDF.Interface.Enums;

namespace VELTATIA.TRS.Common.PDF.Interface
{
    /// <summary>
    /// Low-level (Cos) PDF object: an array, a dictionary or a plain value.
    /// </summary>
    public interface ICosObject
    {
        new CosTypes GetType();
        ICosObject ArrayGet(int index);
        ICosObject DictGet(string key);
        string StringValue();
        string NameValue();
        int IntegerValue();
    }
}
