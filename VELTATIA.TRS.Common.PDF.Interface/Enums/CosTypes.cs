namespace VELTATIA.TRS.Common.PDF.Interface.Enums
{
    /// <summary>
    /// Type of a low-level (Cos) PDF object; both spellings the callers use name the same values.
    /// </summary>
    public enum CosTypes
    {
        /// <summary>No object, or the PDF null object.</summary>
        coNull = 0,
        COS_TYPE_NONE = coNull,
        coInteger = 1,
        COS_TYPE_INTEGER = coInteger,
        coReal = 2,
        COS_TYPE_REAL = coReal,
        coBoolean = 3,
        COS_TYPE_BOOLEAN = coBoolean,
        coName = 4,
        COS_TYPE_NAME = coName,
        coString = 5,
        COS_TYPE_STRING = coString,
        coDictionary = 6,
        COS_TYPE_DICT = coDictionary,
        coArray = 7,
        COS_TYPE_ARRAY = coArray,
        coStream = 8,
        /// <summary>A number whose integer or real kind the library does not tell.</summary>
        COS_TYPE_NUMBER = 9
    }
}
