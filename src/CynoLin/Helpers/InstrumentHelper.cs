/*
 * Converts the data stream's instrument records into platform symbols and types. It builds display
 * symbols and identifiers, classifies records as option, index, future or stock, maps "CE"/"PE" to
 * option rights and parses expiry dates. Symbols are made safe by replacing "-", " " and "&" with
 * the underscore runs from Formats, in that order. GetInstrument searches the Instrument elements
 * that NTDbHelper.UpdateInstruments stores in a master's UserData. It returns the identifier of
 * the first element matching the instrument's expiry month, option right and strike.
 */
using nimbleStream.DataStream;
using CynoLin.Cache;
using VeltaLia.Cbi;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using VeltaLia.Core;

namespace CynoLin.Helpers
{
  internal class InstrumentHelper
  {
    /// <summary>
    /// Adds a roman-numeral suffix per back-adjusted level: product "A B" at level 2 gives symbol
    /// "A B-II" and identifier "A_B_II". Any other level keeps the product as symbol and replaces
    /// only "&amp;" in the identifier.
    /// </summary>
    internal static KeyValuePair<string, string> GetUiBackAdjusted(string product, int level)
    {
      var symbol = product;
      var identifier = product.Replace("&", Formats.AmpersandReplacePattern);
      switch (level)
      {
        case 1:
          symbol = $"{product}-I";
          identifier = $"{product}_I".Replace("-", Formats.MinusReplacePattern)
            .Replace(" ", Formats.SpaceReplacePattern)
            .Replace("&", Formats.AmpersandReplacePattern);
          break;
        case 2:
          symbol = $"{product}-II";
          identifier = $"{product}_II".Replace("-", Formats.MinusReplacePattern)
            .Replace(" ", Formats.SpaceReplacePattern)
            .Replace("&", Formats.AmpersandReplacePattern);
          break;
        case 3:
          symbol = $"{product}-III";
          identifier = $"{product}_III".Replace("-", Formats.MinusReplacePattern)
            .Replace(" ", Formats.SpaceReplacePattern)
            .Replace("&", Formats.AmpersandReplacePattern);
          break;
      }

      return new KeyValuePair<string, string>(symbol, identifier);
    }

    internal static string GetUiSymbol(DS_InstrumentsResultItem value, string exchange)
    {
      string symbol;
      switch (ToInstrumentType(value))
      {
        case InstrumentType.Future:
          // Only CDS and NFO futures carry the expiry, reformatted from ddMMMyyyy to ddMMMyy
          // before "FUT"; futures on other exchanges are just product plus "FUT".
          symbol = exchange == "CDS" || exchange == "NFO"
            ? $"{value.Product}{ParseDate(value.Expiry, Formats.DATE).ToString(Formats.SHORT_YEAR, CultureInfo.InvariantCulture)}FUT"
            : $"{value.Product}FUT";
          break;
        case InstrumentType.Stock:
          symbol = value.Name;
          break;
        case InstrumentType.Index:
          symbol = value.Identifier;
          break;
        case InstrumentType.Option:
          // The strike's decimal point becomes a space and then "_" below. For example, strike
          // 102.5 with type "CE" ends in "_102_5CE".
          symbol = $"{value.Product}{ParseDate(value.Expiry, Formats.DATE).ToString(Formats.SHORT_YEAR, CultureInfo.InvariantCulture)}_{value.StrikePrice.ToString(CultureInfo.InvariantCulture).Replace(".", " ")}{value.OptionType}";
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      // The replacement order matters: "-" becomes "__" before spaces become "_", so the
      // underscore runs do not get rewritten again.
      symbol = symbol.Replace("-", Formats.MinusReplacePattern)
        .Replace(" ", Formats.SpaceReplacePattern)
        .Replace("&", Formats.AmpersandReplacePattern);

      return symbol.ToUpper();
    }

    /// <summary>
    /// Checks run in priority order: a positive strike means Option even when an expiry is set,
    /// then an index name means Index, then an expiry means Future, and everything else is Stock.
    /// </summary>
    internal static InstrumentType ToInstrumentType(InstrumentInfo value)
    {
      var type = InstrumentType.Unknown;
      if (value.StrikePrice > 0)
      {
        type = InstrumentType.Option;
      }
      else if (!string.IsNullOrEmpty(value.IndexName))
      {
        type = InstrumentType.Index;
      }
      else if (!string.IsNullOrEmpty(value.Expiry))
      {
        type = InstrumentType.Future;
      }
      else if (value.BackAdjusted)
      {
        type = InstrumentType.Stock;
      }
      else
      {
        type = InstrumentType.Stock;
      }

      return type;
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so null, empty, "ce" or any other text gives Unknown.
    /// </summary>
    internal static OptionRight GetOptionRight(string value)
    {
      var type = OptionRight.Unknown;
      if (!string.IsNullOrEmpty(value))
      {
        if (value.Equals("CE"))
        {
          type = OptionRight.Call;
        }
        else if (value.Equals("PE"))
        {
          type = OptionRight.Put;
        }
      }

      return type;
    }

    internal static DateTime ParseDate(string value, string format = Formats.DATE, bool trimDay = false)
    {
      if (!string.IsNullOrEmpty(value))
      {
        // A DATE-format value that starts with a letter has no day, so "01" is prefixed and the
        // result is the first of that month.
        if (Formats.DATE == format && !char.IsDigit(value[0]))
        {
          value = "01" + value;
        }
      }

      // The TryParseExact result is ignored, so unparsable input yields DateTime.MinValue instead
      // of an exception.
      DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date);
      if (trimDay)
      {
        // Moves to the first of the month: day 17 becomes day 17 - 16 = 1.
        date = date.AddDays(-date.Day + 1);
      }

      return Globals.ToApplicationTime(date);
    }

    /// <summary>
    /// When no Instruments element exists or no element matches, the default pair with null key and
    /// value is returned.
    /// </summary>
    internal static KeyValuePair<string, string> GetInstrument(Instrument value)
    {
      var r = new KeyValuePair<string, string>();
      var instruments = value.MasterInstrument.UserData.Element("Instruments")?.Elements("Instrument").ToList();
      if (instruments != null)
      {
        foreach (var element in instruments)
        {
          var expireAttribute = element.Attribute("Expire");
          var date = DateTime.MinValue;
          if (expireAttribute != null)
          {
            date = DateTime.Parse(expireAttribute.Value);
          }

          // The day is ignored. An element matches when it has no Expire, when the instrument's
          // expiry is Globals.MaxDate, or when month and year agree.
          var expiryMatches = date.Equals(DateTime.MinValue) ||
                              (value.Expiry.Equals(Globals.MaxDate) ||
                               (date.Month == value.Expiry.Month && date.Year == value.Expiry.Year));

          var rightAttribute = element.Attribute("OptionRight");
          bool rightMatches;
          bool strikeMatches;
          // Stock masters match on expiry alone.
          if (value.MasterInstrument.InstrumentType == InstrumentType.Stock)
          {
            rightMatches = true;
            strikeMatches = true;
          }
          else
          {
            // A missing OptionRight attribute accepts any right; a present one is compared with
            // the enum's name as text.
            rightMatches = rightAttribute == null || rightAttribute.Value == value.OptionRight.ToString();
            var strikeAttribute = element.Attribute("StrikePrice");
            // The strike must be present and equal the instrument's strike written as
            // invariant-culture text, such as "102.5".
            strikeMatches = strikeAttribute != null && strikeAttribute.Value == value.StrikePrice.ToString(CultureInfo.InvariantCulture);
          }

          if (expiryMatches && rightMatches && strikeMatches)
          {
            var identifier = element.Attribute("Identifier");
            // The first matching element without an Identifier ends the search with the empty
            // result; later elements are not tried.
            if (identifier == null) break;
            r = new KeyValuePair<string, string>(value.MasterInstrument.Description.ToUpper(), identifier.Value.ToUpper());
            break;
          }
        }
      }

      return r;
    }

    /// <summary>
    /// Same priority as the InstrumentInfo overload, applied to stream result items.
    /// </summary>
    private static InstrumentType ToInstrumentType(DS_InstrumentsResultItem value)
    {
      var type = InstrumentType.Unknown;
      if (value.StrikePrice > 0)
      {
        type = InstrumentType.Option;
      }
      else if (!string.IsNullOrEmpty(value.IndexName))
      {
        type = InstrumentType.Index;
      }
      else if (!string.IsNullOrEmpty(value.Expiry))
      {
        type = InstrumentType.Future;
      }
      else
      {
        type = InstrumentType.Stock;
      }

      return type;
    }
  }
}
