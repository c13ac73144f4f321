namespace Cyrenex.SPMigrator.SKModels.Common
{
    /// <summary>
    /// A key and its value (a class, unlike KeyValuePair, so its values can be set).
    /// </summary>
    public class SKKeyValuePair<TKey, TValue>
    {
        public TKey Key { get; set; }
        public TValue Value { get; set; }
    }
}
