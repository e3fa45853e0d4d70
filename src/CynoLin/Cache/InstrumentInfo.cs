/*
 * Holds one instrument's descriptive fields for XML caching, with equality and hashing based only
 * on Identifier so the same instrument can be matched across loads; only IsEnabled raises
 * PropertyChanged when set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CynoLin.Annotations;
using XmlSerialization = System.Xml.Serialization;

namespace CynoLin.Cache
{
    [XmlSerialization.XmlRoot()]
    public class InstrumentInfo : INotifyPropertyChanged
    {

        public InstrumentInfo()
        {
        }

        /// <summary>
        /// Property set for all instruments.
        /// </summary>
        [XmlSerialization.XmlAttribute()]
        public string Identifier { get; set; }
        [XmlSerialization.XmlAttribute()]
        public string Name { get; set; }
        [XmlSerialization.XmlAttribute()]
        public bool BackAdjusted { get; set; }
        [XmlSerialization.XmlAttribute()]
        public string TradeSymbol { get; set; }
        [XmlSerialization.XmlAttribute()]
        public string Expiry { get; set; }
        [XmlSerialization.XmlAttribute()]
        public string IndexName { get; set; }
        [XmlSerialization.XmlAttribute()]
        public string Product { get; set; }
        [XmlSerialization.XmlAttribute()]
        public string ProductMonth { get; set; }
        /// <summary>
        /// Options only property set. 
        /// </summary>
        [XmlSerialization.XmlAttribute()]
        public string OptionType { get; set; }
        [XmlSerialization.XmlAttribute()]
        public double StrikePrice { get; set; }

        /// <summary>
        /// Backing field so the IsEnabled setter can raise PropertyChanged; the other
        /// auto-properties notify nobody when changed.
        /// </summary>
        private bool _isEnabled;
        [XmlSerialization.XmlAttribute()]
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                // CallerMemberName fills in "IsEnabled" here, and the event fires even when the
                // new value equals the old one.
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool Equals(InstrumentInfo other)
        {
            // Only Identifier counts: two instances with the same Identifier but different Name or
            // IsEnabled compare equal.
            return Identifier == other.Identifier;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so a derived-class instance never equals a
            // plain InstrumentInfo even with the same Identifier.
            return obj.GetType() == GetType() && Equals((InstrumentInfo)obj);
        }

        public override int GetHashCode()
        {
            // A null Identifier hashes to 0, matching Equals, which treats two null Identifiers as
            // equal.
            return Identifier?.GetHashCode() ?? 0;
        }
    }
}
