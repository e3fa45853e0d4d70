/*
 * Keeps one exchange's instrument list, stored as Exchange.xml in a per-exchange folder under the
 * roaming application-data folder. Exchange must be set before Save, LoadInstruments,
 * InstrumentsCount or LastLoadTime are used, since it forms both the folder and the file name.
 * Reading InstrumentsCount loads the file on demand when the list is empty, and LoadInstruments
 * copies loaded items into the existing collection under a lock on it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using CynoLin.Helpers;
using XmlSerialization = System.Xml.Serialization;

namespace CynoLin.Cache
{
    [XmlSerialization.XmlRoot()]
    public sealed class LocalInstruments : XData, INotifyPropertyChanged
    {
        internal static readonly string Folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\nimbleStreamNTPlugin\\Exchanges\\";

        [XmlSerialization.XmlAttribute()]
        public string Exchange { get; set; }

        [XmlSerialization.XmlElement()]
        public ObservableCollection<InstrumentInfo> Instruments
        {
            get => _instruments;
            set
            {
                _instruments = value;
                OnPropertyChanged();
            }

        }

        /// <summary>
        /// An empty list triggers a load from disk, so the first read after construction fills it;
        /// if the file yields nothing or any step throws, 0 is returned.
        /// </summary>
        public int InstrumentsCount
        {
            get
            {
                int result = 0;
                try
                {
                    lock (Instruments)
                    {
                        if (Instruments.Count == 0)
                            LoadInstruments();

                        result = Instruments.Count;
                    }
                }
                catch (Exception e)
                {

                }
                return result;
            }
        }

        public string LastLoadTime
        {
            get
            {
                string result = "-";

                try
                {
                    var time = File.GetLastWriteTime(Path + Filename);
                    // File.GetLastWriteTime returns a 1601 date for a missing file, which this
                    // year check turns into "-".
                    if (time.Year > 2000)
                        result = time.ToShortDateString();
                }
                catch (Exception e)
                {
                }

                return result;
            }
        }

        public LocalInstruments()
        {
            _instruments = new ObservableCollection<InstrumentInfo>();
        }

        #region file methods

        /// <summary>
        /// For Exchange "ABC", Path is Folder plus "ABC\" and Filename is "ABC.xml".
        /// </summary>
        private string Path => Folder + Exchange + "\\";

        private string Filename => Exchange + ".xml";

        public void Save()
        {
            var xml = this.XmlSerialize<LocalInstruments>();
            FileHelper.SaveFile(Filename, xml, Path);
        }

        public void LoadInstruments()
        {
            var xml = FileHelper.LoadFile(Filename, Path);
            var instruments = XmlDeSerialize<LocalInstruments>(xml);
            if (instruments != null)
            {
                lock (Instruments)
                {
                    // Clearing and refilling the same collection, rather than assigning
                    // Instruments, keeps existing CollectionChanged subscribers attached; a null
                    // deserialization leaves the current items untouched.
                    Instruments.Clear();
                    foreach (var instr in instruments.Instruments)
                        Instruments.Add(instr);
                }
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        [CynoLin.Annotations.NotifyPropertyChangedInvocator()]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private ObservableCollection<InstrumentInfo> _instruments;
    }
}
