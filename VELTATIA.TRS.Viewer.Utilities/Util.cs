/*
 * Turns database values into .NET values and .NET dates back into query parameters, with NULL
 * mapped to 0, empty text, false, null or DateTime.MinValue depending on the method. Encrypt and
 * Decrypt share one AES key that the lazy UrlKey builds on first use and keeps for the life of the
 * process. The XML helpers match names by local name. GetXmlNodes resolves XPath prefixes only
 * from the namespace declarations it finds, so an "ns:" path depends on InitializeNamespace having
 * declared "ns" first. The Const classes hold the table and column names the data access uses.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using VELTATIA.TRS.Viewer.Configuration;

namespace VELTATIA.TRS.Viewer.Utilities
{
    /// <summary>
    /// Conversions between database values and .NET values, XML helpers and small string helpers
    /// the viewer's data access and logic share. A database NULL (DBNull or null) or a value that
    /// does not convert gives the type's default.
    /// </summary>
    public static class Util
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// CreateUrlKey runs once, on the first Encrypt or Decrypt, and every later call reuses
        /// that key. A key made for the process does not carry over to another process, so text it
        /// protected is not expected to decrypt there.
        /// </summary>
        private static readonly Lazy<byte[]> UrlKey = new Lazy<byte[]>(CreateUrlKey);

        public static class Const
        {
            public static class TableName
            {
                public const string TBL_ARCHIVEDOSSIER = "VWR_ArchiveDossier";
                public const string TBL_ATTRIBUTENAME = "VWR_Indx_AttributeName";
                public const string TBL_GROUPEDSUBMISSION = "VWR_GroupedSubmission";
                public const string TBL_INDXSUBMISSION = "VWR_INDX_Submission";
                public const string TBL_METADATA = "VWR_Indx_Metadata";
            }

            public static class ColumName
            {
                public const string APPLICATION_NAME = "ApplicationName";
                public const string ATTR_NAME = "AttrName";
                public const string ATTR_NAME_KEY = "AttrNameKey";
                public const string DOSSIER_KEY = "DossierKey";
                public const string DOSSIER_TYPE = "DossierType";
                public const string ECTD_CONNECTION_KEY = "ECTDConnectionKey";
                public const string GROUP_SUB_KEY = "GroupSubKey";
                public const string INACTIVE = "Inactive";
                public const string IND_INDEX = "IndexObjectId";
                public const string IND_REGIONAL = "RegionalObjectId";
                public const string LAST_CACHED_DATE = "LastCachedDate";
                public const string LAST_MODIFIED_DATE = "LastModifiedDate";
                public const string LAST_UPDATE_TIME = "LastUpdateTime";
                public const string NON_PRIMARY_SUBMISSION_KEY = "NPRSUBKEY";
                public const string PRIMARY_SUBMISSION_KEY = "PRSUBKEY";
                public const string SEQUENCE_COUNT = "SequenceCount";
                public const string SEQUENCE_NUMBER = "SequenceNumber";
                public const string SUBMISSION_KEY = "SubmissionKey";
                public const string VALUE = "Value";
            }
        }

        #region Database values

        public static long Db2Long(object value)
        {
            // The value goes through invariant text, so boxed numbers of any type and numeric
            // strings parse the same way. NumberStyles.Any turns " 1,234 " into 1234 and "(5)"
            // into -5. A fraction such as "12.5" fails the integer parse and gives 0, and so does
            // a value out of range.
            return IsNull(value) || !long.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out var result) ? 0 : result;
        }

        public static int Db2Int(object value)
        {
            // Parses the same way as Db2Long. A value beyond the Int32 range, such as 3000000000,
            // fails TryParse and gives 0 instead of throwing.
            return IsNull(value) || !int.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out var result) ? 0 : result;
        }

        public static string Db2String(object value)
        {
            return IsNull(value) ? string.Empty : System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static bool Db2Bool(object value)
        {
            return Db2Boolable(value) ?? false;
        }

        public static bool? Db2Boolable(object value)
        {
            if (IsNull(value)) return null;
            if (value is bool b) return b;
            var text = System.Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            if (bool.TryParse(text, out var parsed)) return parsed;
            // Any whole number counts, so 0 is false and 1 or -1 is true. Text that is not a bool,
            // a number, "Y" or "YES" (for example "N") gives false, not null.
            if (long.TryParse(text, out var number)) return number != 0;
            return text.Equals("Y", StringComparison.OrdinalIgnoreCase) || text.Equals("YES", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A UTC time in the server's local time; Local and Unspecified times unchanged.</summary>
        public static DateTime GetLocalDateTime(this DateTime dateTime)
        {
            return dateTime.Kind == DateTimeKind.Utc ? dateTime.ToLocalTime() : dateTime;
        }

        public static DateTime Db2Date(object value)
        {
            // NULL and unparseable values both become DateTime.MinValue, which DotnetDateToSqlDate
            // turns back into DBNull.
            return DbDateToNullableDate(value) ?? DateTime.MinValue;
        }

        public static DateTime? DbDateToNullableDate(object value)
        {
            if (IsNull(value)) return null;
            if (value is DateTime date) return date;
            // Text dates parse with the invariant culture, so a slash date is read month first.
            return DateTime.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed) ? parsed : null;
        }

        /// <summary>A date for a query parameter: DateTime.MinValue (no date) becomes DBNull.</summary>
        public static object DotnetDateToSqlDate(DateTime? value)
        {
            return value == null || value.Value == DateTime.MinValue ? DBNull.Value : value.Value;
        }

        public static object DotnetNullableDateToSqlDate(this DateTime? value)
        {
            return DotnetDateToSqlDate(value);
        }

        private static bool IsNull(object value)
        {
            return value == null || value == DBNull.Value;
        }

        #endregion

        #region Objects

        /// <summary>Deep copy through JSON, keeping the runtime type.</summary>
        public static object CloneObject(object source)
        {
            if (source == null) return null;
            // Only members that Json.NET serializes by default are copied, so private fields are
            // not carried over. An object graph with a reference loop throws here.
            var json = JsonConvert.SerializeObject(source);
            return JsonConvert.DeserializeObject(json, source.GetType());
        }

        /// <summary>Copies the public properties that both types share into a new TTarget.</summary>
        public static TTarget CopyTo<TSource, TTarget>(this TSource source) where TTarget : new()
        {
            if (source == null) return default(TTarget);
            var target = new TTarget();
            // Properties are read from the static type TSource, so members declared only by a
            // runtime subclass are not copied. Indexers and write-only properties are skipped.
            foreach (var sourceProperty in typeof(TSource).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var targetProperty = typeof(TTarget).GetProperty(sourceProperty.Name, BindingFlags.Public | BindingFlags.Instance);
                // A value is copied only when the target property type accepts the source type as
                // it is. An int source does not fill a long target, while a string does fill an
                // object target.
                if (targetProperty != null && targetProperty.CanWrite && targetProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                {
                    targetProperty.SetValue(target, sourceProperty.GetValue(source));
                }
            }
            return target;
        }

        public static T GetEnumValue<T>(string value, T defaultValue) where T : struct
        {
            // Matching ignores case. Numeric text such as "7" also parses, even when no member has
            // that value.
            return Enum.TryParse(value, true, out T result) ? result : defaultValue;
        }

        #endregion

        #region Strings

        public static string UrlEncode(string value)
        {
            return WebUtility.UrlEncode(value);
        }

        public static bool RegularExpressionMatch(string pattern, string input)
        {
            // The pattern is not anchored, so it matches anywhere in input unless it contains ^
            // and $.
            return input != null && Regex.IsMatch(input, pattern);
        }

        public static string ReplaceSpecialCharactersExceptSpace(string value)
        {
            // \w covers letters of any script, digits and underscore, so "a-b_c!" gives "ab_c".
            return value == null ? null : Regex.Replace(value, @"[^\w\s]", string.Empty);
        }

        public static string RemoveSpecialCharactersForPath(string value)
        {
            // Also keeps '/', '-' and '.', so "a/b-c.txt?" gives "a/b-c.txt". A backslash is
            // removed.
            return value == null ? null : Regex.Replace(value, @"[^\w\s/\-.]", string.Empty);
        }

        /// <summary>
        /// Protects a value put into a URL (AES, URL-safe Base64). The key comes from the viewer
        /// setting "UrlEncryptionKey" (Base64, 32 bytes); without it a key is made for this process.
        /// </summary>
        public static string Encrypt(string plainText)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = UrlKey.Value;
                // A fresh random IV on each call makes the same text encrypt differently every
                // time. The IV is written as the first 16 bytes of the output.
                aes.GenerateIV();
                var data = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                // With PKCS7 padding a 5-byte text fills one 16-byte block. IV plus cipher is 32
                // bytes, which encodes to 43 URL-safe characters.
                var cipher = aes.EncryptCbc(data, aes.IV);
                return Base64UrlEncode(aes.IV.Concat(cipher).ToArray());
            }
        }

        public static string Decrypt(string encrypted)
        {
            if (string.IsNullOrEmpty(encrypted)) return string.Empty;
            try
            {
                var all = Base64UrlDecode(encrypted);
                using (var aes = Aes.Create())
                {
                    aes.Key = UrlKey.Value;
                    // Reads back Encrypt's layout, with the first 16 bytes as the IV and the rest
                    // as the cipher.
                    var iv = all.Take(16).ToArray();
                    return Encoding.UTF8.GetString(aes.DecryptCbc(all.Skip(16).ToArray(), iv));
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                Log.Warn("A value that cannot be decrypted was given", ex);
                return string.Empty;
            }
        }

        private static byte[] CreateUrlKey()
        {
            var configured = ViewerAppSettings.GetViewerConfigValue("UrlEncryptionKey", string.Empty);
            if (!string.IsNullOrEmpty(configured))
            {
                // A setting that is not Base64 throws FormatException here. The Lazy keeps that
                // exception, so each Encrypt call throws it, and Decrypt's catch turns it into
                // empty text.
                var key = System.Convert.FromBase64String(configured);
                if (key.Length == 32) return key;
                Log.Warn("UrlEncryptionKey is not 32 bytes; a process key is used");
            }
            // A missing or wrong-length setting ends here with a random 32-byte key, which means
            // AES-256.
            return RandomNumberGenerator.GetBytes(32);
        }

        private static string Base64UrlEncode(byte[] data)
        {
            // '+' becomes '-', '/' becomes '_' and the trailing '=' are dropped, so the text can
            // go into a URL without escaping.
            return System.Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] Base64UrlDecode(string text)
        {
            var s = text.Replace('-', '+').Replace('_', '/');
            // (4 - length % 4) % 4 restores the padding: 43 characters get one '=', 42 get two and
            // 44 get none. A length with remainder 1 gets three, which fails with FormatException,
            // and Decrypt catches that.
            return System.Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }

        #endregion

        #region XML

        public static string GetAttributeValueInXmlNode(this XElement element, string attributeName)
        {
            // Attributes match by local name, so both "xlink:href" and a plain "href" are found as
            // "href". The first one in document order wins.
            return element?.Attributes().FirstOrDefault(a => a.Name.LocalName == attributeName)?.Value ?? string.Empty;
        }

        public static string GetXmlNodeName(this XElement element)
        {
            return element?.Name.LocalName ?? string.Empty;
        }

        /// <summary>
        /// The first element of the document with that local name, whatever its namespace; null
        /// when there is none.
        /// </summary>
        public static XElement GetElement(this XDocument document, string localName)
        {
            return document?.Descendants().FirstOrDefault(e => e.Name.LocalName == localName);
        }

        public static string GetXmlAttributeName(XElement element, XAttribute attribute)
        {
            if (attribute == null) return string.Empty;
            // An attribute whose namespace has no prefix declared in scope is returned with its
            // local name only.
            var prefix = element?.GetPrefixOfNamespace(attribute.Name.Namespace);
            return string.IsNullOrEmpty(prefix) ? attribute.Name.LocalName : prefix + ":" + attribute.Name.LocalName;
        }

        /// <summary>
        /// Declares the document's default namespace under the prefix "ns" on its root, so that
        /// GetXmlNodes can resolve "ns:" paths into it; a document without one is left as it is.
        /// </summary>
        public static void InitializeNamespace(XDocument xmlDoc)
        {
            var root = xmlDoc?.Root;
            // Returns early when the root already declares "ns", so a second call changes nothing
            // and an existing binding is not overwritten.
            if (root == null || string.IsNullOrEmpty(root.Name.NamespaceName) || root.Attribute(XNamespace.Xmlns + "ns") != null)
            {
                return;
            }
            // Only the root's namespace is bound to "ns". Elements in a different default
            // namespace cannot be reached through "ns:".
            root.SetAttributeValue(XNamespace.Xmlns + "ns", root.Name.NamespaceName);
        }

        public static System.Collections.Generic.IEnumerable<XElement> GetXmlNodes(XElement element, string xpath)
        {
            if (element == null) return Enumerable.Empty<XElement>();
            var resolver = new XmlNamespaceManager(new NameTable());
            // Declarations are gathered from the element and its descendants, not from its
            // ancestors. So the "ns" that InitializeNamespace puts on the root is seen only when
            // element is the root. The unprefixed default declaration is skipped because XPath
            // cannot use it.
            foreach (var ns in element.DescendantsAndSelf().Attributes().Where(a => a.IsNamespaceDeclaration && a.Name.LocalName != "xmlns"))
            {
                resolver.AddNamespace(ns.Name.LocalName, ns.Value);
            }
            return element.XPathSelectElements(xpath, resolver);
        }

        #endregion
    }
}
