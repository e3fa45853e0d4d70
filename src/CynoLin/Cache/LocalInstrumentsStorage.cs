/*
 * Lists the exchanges that have a subfolder under LocalInstruments.Folder, giving one
 * LocalInstruments per subfolder with only Exchange set; instruments load later on demand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CynoLin.Helpers;
using XmlSerialization = System.Xml.Serialization;

namespace CynoLin.Cache
{
    [XmlSerialization.XmlRoot()]
    public class LocalInstrumentsStorage : XData
    {
        public LocalInstrumentsStorage()
        {
            Value = new List<LocalInstruments>();
        }

        [XmlSerialization.XmlElement()]
        public List<LocalInstruments> Value { get; set; }


        public static List<LocalInstruments> GetExchanges()
        {
            List<LocalInstruments> list = new List<LocalInstruments>();

            try
            {
                // GetDirectories returns full paths that begin with Folder, so removing its length
                // leaves the subfolder name, e.g. Folder + "ABC" becomes "ABC".
                var instruments = Directory.GetDirectories(LocalInstruments.Folder)
                    .Select(o => new LocalInstruments { Exchange = o.Remove(0, LocalInstruments.Folder.Length)});

                list.AddRange(instruments);

            }
            catch (Exception e)
            {

            }

            // Any exception, such as a missing Exchanges folder, yields an empty list.
            return list;
        }
    }
}
