using System;
using System.IO;
using System.Reactive.Subjects;
using Newtonsoft.Json;

namespace Plugin.Sdk.Services
{
    /// <summary>
    /// Keeps the settings of type T in a JSON file beside the plug-in; a missing file gives the defaults.
    /// </summary>
    public class ConfigurationService<T> where T : new()
    {
        private readonly string _path = Path.Combine(
            Path.GetDirectoryName(typeof(T).Assembly.Location), typeof(T).Name + ".json");

        private readonly Subject<T> _changed = new Subject<T>();

        public IObservable<T> Changed => _changed;

        public T Get() => File.Exists(_path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(_path)) : new T();

        public void Save(T configuration)
        {
            File.WriteAllText(_path, JsonConvert.SerializeObject(configuration, Formatting.Indented));
            _changed.OnNext(configuration);
        }
    }
}
