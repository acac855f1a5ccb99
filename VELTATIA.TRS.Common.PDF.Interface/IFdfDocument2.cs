using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.PDF.Interface
{
    /// <summary>
    /// FDF (form data) document used to carry annotations; its entries read and written as dictionaries keyed by annotation name.
    /// </summary>
    public interface IFdfDocument2 : IDisposable
    {
        void Open(string fdfData);
        void Open(byte[] fdfData);
        void Save(string path);
        string SaveAsXFDF();
        List<Dictionary<string, string>> GetAllDictionary();
        void SetAllDictionary(List<Dictionary<string, string>> dictionaries, string keyName);
    }
}
