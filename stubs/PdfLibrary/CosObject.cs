// Part of the PDF library stand-in (see Library.cs).
using System;
using System.Globalization;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Interface.Enums;

namespace VELTATIA.TRS.Common.PDF.Library
{
    /// <summary>
    /// A low-level object of an open document; references are followed on reading. A key or
    /// index that is not there gives null.
    /// </summary>
    public class CosObject : ICosObject2
    {
        private readonly Document _document;
        private readonly PdfItem _item;

        public CosObject(Document document, PdfItem item)
        {
            _document = document;
            _item = item;
        }

        internal PdfItem Value => Resolve(_item);

        internal static PdfItem Resolve(PdfItem item)
        {
            return item is PdfReference reference ? reference.Value : item;
        }

        public new CosTypes GetType()
        {
            switch (Value)
            {
                case null:
                case PdfNull _:
                case PdfNullObject _:
                    return CosTypes.coNull;
                case PdfInteger _:
                case PdfLongInteger _:
                case PdfIntegerObject _:
                case PdfLongIntegerObject _:
                    return CosTypes.coInteger;
                case PdfReal _:
                case PdfRealObject _:
                    return CosTypes.coReal;
                case PdfBoolean _:
                case PdfBooleanObject _:
                    return CosTypes.coBoolean;
                case PdfName _:
                case PdfNameObject _:
                    return CosTypes.coName;
                case PdfString _:
                case PdfStringObject _:
                    return CosTypes.coString;
                case PdfArray _:
                    return CosTypes.coArray;
                case PdfDictionary dictionary:
                    return dictionary.Stream != null && !(dictionary is PdfPage) ? CosTypes.coStream : CosTypes.coDictionary;
                default:
                    return CosTypes.coNull;
            }
        }

        public ICosObject ArrayGet(int index)
        {
            return Value is PdfArray array && index >= 0 && index < array.Elements.Count
                ? new CosObject(_document, array.Elements[index])
                : null;
        }

        public ICosObject DictGet(string key)
        {
            if (!(Value is PdfDictionary dictionary)) return null;
            string name = key.StartsWith("/", StringComparison.Ordinal) ? key : "/" + key;
            PdfItem item = dictionary.Elements[name];
            return item == null ? null : new CosObject(_document, item);
        }

        public string StringValue()
        {
            switch (Value)
            {
                case PdfString text: return text.Value;
                case PdfStringObject text: return text.Value;
                case PdfName _:
                case PdfNameObject _: return NameValue();
                default: return Value?.ToString();
            }
        }

        public string NameValue()
        {
            string name = Value is PdfName pdfName ? pdfName.Value : Value is PdfNameObject nameObject ? nameObject.Value : null;
            return name != null && name.StartsWith("/", StringComparison.Ordinal) ? name.Substring(1) : name;
        }

        public int IntegerValue()
        {
            return (int)Math.Round(RealValue());
        }

        public double RealValue()
        {
            return ToDouble(Value);
        }

        internal static double ToDouble(PdfItem item)
        {
            switch (item)
            {
                case PdfInteger number: return number.Value;
                case PdfLongInteger number: return number.Value;
                case PdfIntegerObject number: return number.Value;
                case PdfLongIntegerObject number: return number.Value;
                case PdfReal number: return number.Value;
                case PdfRealObject number: return number.Value;
                case PdfBoolean flag: return flag.Value ? 1 : 0;
                case PdfBooleanObject flag: return flag.Value ? 1 : 0;
                default:
                    return double.TryParse(item?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0;
            }
        }

        public bool BooleanValue()
        {
            return Value is PdfBoolean flag ? flag.Value : Value is PdfBooleanObject flagObject ? flagObject.Value : RealValue() != 0;
        }

        public bool IsIndirect()
        {
            return _item is PdfReference || (_item is PdfObject pdfObject && pdfObject.IsIndirect);
        }

        /// <summary>
        /// The index of the page a page object is; a number (the page of a remote go-to) is the
        /// index itself; anything else gives -1.
        /// </summary>
        public int GetPageIndexFromCosObj()
        {
            PdfItem value = Value;
            if (value is PdfDictionary dictionary) return _document.IndexOfPage(dictionary);
            if (GetType() == CosTypes.coInteger || GetType() == CosTypes.coReal) return IntegerValue();
            return -1;
        }
    }
}
