using System;
using System.IO;
using System.Xml.Serialization;

namespace SharedClasses.Utils
{
    /// <summary>
    /// Reads and writes objects as XML files (ApplicationInfo.xml, ApplicationIdentity.cfg).
    /// </summary>
    public static class FileHandler
    {
        /// <summary>
        /// Returns default(T) when the file is missing or cannot be read as a T.
        /// </summary>
        public static T ReadFile<T>(string path)
        {
            try
            {
                if (!File.Exists(path))
                    return default(T);

                using (FileStream stream = File.OpenRead(path))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        public static void WriteFile<T>(T obj, string path)
        {
            using (FileStream stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, obj);
            }
        }
    }
}
