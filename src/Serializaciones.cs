using System;
using System.Xml.Serialization;
using System.IO;
using System.Text;


namespace Obrorio
{
    /// <summary>
    /// Methods for properties serialization and deserialization
    /// </summary>   
    public static class Serializaciones
    {
        /// <summary>
        /// Write object to a file given path
        /// </summary>
        /// <param name="obj">Object to serialize</param>
        /// <param name="path">Path to save</param>
        public static void WriteToFile(object obj, string path)
        {

            // The serializer uses the runtime type, not the declared one. StreamWriter overwrites
            // an existing file and writes UTF-8.
            XmlSerializer x = new XmlSerializer(obj.GetType());

            using (StreamWriter writer = new StreamWriter(path))
            {
                x.Serialize(writer, obj);
            }

        }

        /// <summary>
        /// Serialize an object to string
        /// </summary>
        /// <param name="objectInstance">The instance of the object to serialize</param>
        public static string XmlSerializeToString(this object objectInstance)
        {
            var serializer = new XmlSerializer(objectInstance.GetType());
            var sb = new StringBuilder();

            // StringWriter reports UTF-16, so the XML declaration says utf-16 whatever the later
            // storage is.
            using (TextWriter writer = new StringWriter(sb))
            {
                serializer.Serialize(writer, objectInstance);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Deserialize an object from string
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize</typeparam>
        /// <param name="objectData">The string containing the xml model of the object</param>
        public static T XmlDeserializeFromString<T>(string objectData)
        {
            // On failure the null result unboxes to a value type T with a NullReferenceException.
            // A reference T just gets null.
            return (T)XmlDeserializeFromString(objectData, typeof(T));
        }

        /// <summary>
        /// Deserialize an object given an string and its type
        /// </summary>
        /// <param name="objectData">The string containing the xml model of the object</param>
        /// <param name="type">The type of the object to deserialize</param>
        public static object XmlDeserializeFromString(string objectData, Type type)
        {
            try
            {
                var serializer = new XmlSerializer(type);
                object result;

                using (TextReader reader = new StringReader(objectData))
                {
                    result = serializer.Deserialize(reader);
                }

                return result;
            }
            catch (Exception e)
            {
                // Every failure shows a message box and returns null, so callers must handle null
                // and run where a UI can show.
                System.Windows.Forms.MessageBox.Show(e.Message + " Probably you have updated Autocatalog recently");

                return null;
            }
        }
    }


    public class NumeroLLamadas
    {
        public int numero = 0;
    }
}
