namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    /// <summary>
    /// A named value as the admin pages read it, e.g. ("comment", true).
    /// </summary>
    public class p<TKey, TValue>
    {
        public TKey Key { get; }
        public TValue Value { get; }

        public p(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }
    }
}
