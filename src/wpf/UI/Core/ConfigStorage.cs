/*
 * Saves and loads one object of type T as an XML file through XmlSerializer. Save overwrites any
 * existing file at the path, and Load must use the same T the file was saved with.
 */
using System.IO;
using System.Xml.Serialization;

namespace ObvoTia.wpf.UI.Core
{
    /// <summary>
    /// Writes and reads settings and play lists as XML files.
    /// </summary>
    public static class ConfigStorage
    {
        public static void Save<T>(string path, T value)
        {
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }

        public static T Load<T>(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (T) new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
