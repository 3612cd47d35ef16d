// Stand-in for Xam.Plugins.Settings (Plugin.Settings.Abstractions.ISettings): the key/value store the
// app keeps its settings in.
namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        /// <summary>
        /// The value stored under key in the store fileName (the default store for null), or
        /// defaultValue when there is none.
        /// </summary>
        T GetValueOrDefault<T>(string key, T defaultValue, string fileName = null);

        /// <summary>
        /// Stores value under key in the store fileName (the default store for null). True when the
        /// stored value changed.
        /// </summary>
        bool AddOrUpdateValue<T>(string key, T value, string fileName = null);

        bool Contains(string key, string fileName = null);

        void Remove(string key, string fileName = null);

        /// <summary>
        /// Empties the store fileName (the default store for null); other stores keep their values.
        /// </summary>
        void Clear(string fileName = null);
    }
}
