using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GalreBex
{
    /// <summary>
    /// Stored key/value parameters, kept in a file in the app directory. There are two stores: the
    /// normal one and a separate one for a pre-flight session, so a pre-flight app never reads or
    /// overwrites the base app's values.
    /// </summary>
    public class DualParameters
    {
        private static readonly DualParameters Normal = new DualParameters("parameters.json");
        private static readonly DualParameters PreFlight = new DualParameters("parameters.preflight.json");

        private readonly string FileName;

        private DualParameters(string fileName)
        {
            FileName = fileName;
        }

        private string FilePath => Path.Combine(AppSettings.AppDirectory, FileName);

        /// <summary>
        /// The pre-flight store while a pre-flight session runs, otherwise the normal one.
        /// </summary>
        public static DualParameters GetService()
        {
            return App.InPreflight ? PreFlight : Normal;
        }

        public static void ClearPreFlight()
        {
            lock (PreFlight)
            {
                File.Delete(PreFlight.FilePath);
            }
        }

        /// <summary>
        /// Null when the parameter was never saved.
        /// </summary>
        public string GetParameter(string name)
        {
            lock (this)
            {
                return Load().TryGetValue(name, out var value) ? value : null;
            }
        }

        public void SaveParameter(string name, string paramValue)
        {
            lock (this)
            {
                var values = Load();
                values[name] = paramValue;
                Directory.CreateDirectory(AppSettings.AppDirectory);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }
        }

        private Dictionary<string, string> Load()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }
    }
}
