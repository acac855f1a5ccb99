// Stand-in for System.Resources.ResXResourceReader of Windows Forms (System.Windows.Forms.dll), which is
// not on this runtime and not served as a package. It reads the string entries (<data name><value>) of a
// .resx file; typed and file-reference entries are read as their text.
using System.Collections;
using System.Xml;

namespace System.Resources
{
    public class ResXResourceReader : IEnumerable, IDisposable
    {
        private readonly string _fileName;

        public ResXResourceReader(string fileName)
        {
            _fileName = fileName;
        }

        public IDictionaryEnumerator GetEnumerator()
        {
            Hashtable entries = new Hashtable();
            XmlDocument doc = new XmlDocument();
            doc.Load(_fileName);
            foreach (XmlElement data in doc.SelectNodes("/root/data"))
            {
                string name = data.GetAttribute("name");
                if (string.IsNullOrEmpty(name))
                    continue;
                entries[name] = data.SelectSingleNode("value")?.InnerText ?? string.Empty;
            }
            return entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
