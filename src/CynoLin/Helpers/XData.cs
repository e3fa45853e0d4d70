/*
 * Converts an instance to an XML string and back with XmlSerializer, turning any failure into an
 * empty string or a null result instead of an exception.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace CynoLin.Helpers
{
    [Serializable]
    public class XData
    {
        public const string DATETIME_MASK = "MM-dd-yyyy h:mm:ss tt";
        public const string DATE_MASK = "MM-dd-yyyy";

        public string XmlSerialize<T>()
        {
            string data = string.Empty;
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(T));
                StringWriter sw = new StringWriter();

                // Uses a serializer built for T, so T should match the runtime type of this; a
                // mismatch throws inside the try and an empty string is returned.
                ser.Serialize(sw, this);

                data = sw.ToString();
                sw.Close();
            }
            catch (Exception)
            {

            }
            return data;
        }

        public static T XmlDeSerialize<T>(string value)
        {
            object data = null;
            // An empty string skips parsing; null input reaches StringReader, whose exception is
            // swallowed.
            if (value != string.Empty)
            {
                try
                {
                    XmlSerializer ser = new XmlSerializer(typeof(T));
                    using (StringReader sr = new StringReader(value))
                    {
                        data = ser.Deserialize(sr);
                    }
                }
                catch (Exception) { }
            }
            // On skip or failure data stays null, so a reference-type T gets null, while a
            // non-nullable value type makes this cast throw.
            return (T)data;
        }
    }
}
