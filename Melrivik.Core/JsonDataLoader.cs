using System.IO;
using System.Reflection;

namespace Melrivik.Core
{
    public class JsonDataLoader
    {
        public static string GetData(string filename)
        {
            try
            {
                string data = string.Empty;

                // The resource name follows the pattern "Melrivik.Core.JsonData.<name>.json", so
                // the file must be embedded under that namespace path.
                using (StreamReader r = new StreamReader(typeof(JsonDataLoader).GetTypeInfo().Assembly.GetManifestResourceStream($"Melrivik.Core.JsonData.{filename}.json")))
                {
                    data = r.ReadToEnd();
                }

                return data;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
