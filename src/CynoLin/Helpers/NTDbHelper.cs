/*
 * Syncs the platform's instrument database with a local instrument list. UpdateInstruments creates
 * or reuses one master per trade symbol, records future rollovers and stores each identifier as an
 * Instrument element in the master's UserData. RemoveInstruments deletes the platform instrument,
 * its rollover and its entries in every instrument list, and drops the master when few instruments
 * still reference it. Options share a Stock master, so each lookup first remaps Option to Stock.
 * New masters get Indian rupee currency, the NSE exchange and a cached weekday trading-hours
 * template.
 */
using CynoLin.Cache;
using VeltaLia.Cbi;
using VeltaLia.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CynoLin.Helpers
{
  internal class NTDbHelper
  {
    /// <summary>
    /// Filled on the first DefaultTradingHours call and then shared by every master created
    /// afterwards.
    /// </summary>
    private static TradingHours _defaultTradingHours;
    private const string _dfHoursName = "Global_Hours";

    internal static void UpdateInstruments(LocalInstruments storage)
    {
      // Only enabled instruments are used; the first item of each trade-symbol group decides the
      // master's type.
      var groups = storage.Instruments.Where(c => c.IsEnabled).GroupBy(c => c.TradeSymbol);
      foreach (var group in groups)
      {
        var master = GetMasterInstrument(storage.Exchange, group.First());

        if (master == null) continue;
        // An empty Instruments root is added so the Element("Instruments") lookups below find
        // somewhere to add entries.
        if (master.UserData == null)
        {
          master.UserData = new XDocument(new XElement("Instruments"));
        }

        if (master.InstrumentType == InstrumentType.Future)
        {
          var items = group.Select(c => new Rollover { ContractMonth = InstrumentHelper.ParseDate(c.ProductMonth, Formats.DATE, trimDay: true), Date = InstrumentHelper.ParseDate(c.Expiry, Formats.DATE) });
          // A rollover is added only when no existing one has the same contract month and date, so
          // repeated updates add no duplicates.
          foreach (var item in items.Where(c => !master.RolloverCollection.Any(r => r.ContractMonth == c.ContractMonth && r.Date == c.Date)))
          {
            master.RolloverCollection.Add(item);
          }
        }

        foreach (var item in group)
        {
          var right = InstrumentHelper.GetOptionRight(item.OptionType);
          master.CreateInstruments(0, OptionRight.Unknown);

          // One Instrument element is kept per identifier, so repeated updates add no duplicate
          // entries.
          if (master.UserData.Element("Instruments")?.Elements("Instrument").Any(c => (string)c.Attribute("Identifier") == item.Identifier) == true) continue;
          master
            .UserData
            .Element("Instruments")?
            .Add(new XElement("Instrument",
              new XAttribute("Expire", InstrumentHelper.ParseDate(item.Expiry, Formats.DATE)),
              new XAttribute("OptionRight", right),
              new XAttribute("StrikePrice", item.StrikePrice),
              new XAttribute("Identifier", item.Identifier)));
        }
      }
    }

    /// <summary>
    /// Runs one instrument at a time, as the platform's shared collections are not thread-safe.
    /// </summary>
    internal static void RemoveInstruments(IEnumerable<InstrumentInfo> removable)
    {
      foreach (var instrument in removable)
      {
        // The product month, trimmed to its first day, is used both for the instrument lookup and
        // to match the rollover's ContractMonth.
        var expire = InstrumentHelper.ParseDate(instrument.ProductMonth, Formats.DATE, trimDay: true);
        // Options are kept under a Stock master, as GetMasterInstrument creates them.
        var type = InstrumentHelper.ToInstrumentType(instrument);
        if (type == InstrumentType.Option)
        {
          type = InstrumentType.Stock;
        }

        // The lookup uses strike 0 and an unknown right, the same values the update path passes to
        // CreateInstruments.
        var ninjaInstrument = Instrument.DbGet(instrument.TradeSymbol, type,
          Exchange.Nse, expire, 0, OptionRight.Unknown);
        var master = MasterInstrument.DbGet(instrument.TradeSymbol, type);
        if (ninjaInstrument != null)
        {
          ninjaInstrument.DbRemove();
          var rollover = master.RolloverCollection.FirstOrDefault(c => c.ContractMonth == expire && c.Date == InstrumentHelper.ParseDate(instrument.Expiry, Formats.DATE));
          if (rollover != null)
          {
            master.RolloverCollection.Remove(rollover);
          }

          foreach (var instrumentList in InstrumentList.All)
          {
            instrumentList.Instruments.Remove(ninjaInstrument);
          }

          // The master is removed once at most two instruments still reference it.
          if (Instrument.All.Count(c => ReferenceEquals(c.MasterInstrument, master)) <= 2)
          {
            master?.DbRemove();
          }
        }
        else if (master != null)
        {
          // When no instrument is found but its master exists, the master is removed and every
          // list entry pointing at it is dropped.
          master.DbRemove();
          foreach (var instrumentList in InstrumentList.All)
          {
            // A copy is walked, since modifying the list would end its enumeration.
            foreach (var item in instrumentList.Instruments.ToList())
            {
              if (ReferenceEquals(item.MasterInstrument, master))
              {
                instrumentList.Instruments.Remove(item);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Uses the cached template first, then one stored under "Global_Hours". Otherwise it builds
    /// Monday to Friday sessions from 0 to 2359 in "GMT Standard Time"; Saturday and Sunday get no
    /// session.
    /// </summary>
    private static TradingHours DefaultTradingHours()
    {
      var r = _defaultTradingHours ?? TradingHours.Get(_dfHoursName);
      if (r == null)
      {
        r = new TradingHours()
        {
          Name = _dfHoursName,
          Sessions = new System.Collections.ObjectModel.Collection<Session>(),
          TimeZone = "GMT Standard Time"
        };
        r.Sessions.Add(new Session
        {
          BeginDay = DayOfWeek.Monday,
          EndDay = DayOfWeek.Monday,
          BeginTime = 0,
          EndTime = 2359,
          TradingDay = DayOfWeek.Monday
        }
        );
        r.Sessions.Add(new Session
        {
          BeginDay = DayOfWeek.Tuesday,
          EndDay = DayOfWeek.Tuesday,
          BeginTime = 0,
          EndTime = 2359,
          TradingDay = DayOfWeek.Tuesday
        }
        );
        r.Sessions.Add(new Session
        {
          BeginDay = DayOfWeek.Wednesday,
          EndDay = DayOfWeek.Wednesday,
          BeginTime = 0,
          EndTime = 2359,
          TradingDay = DayOfWeek.Wednesday
        }
        );
        r.Sessions.Add(new Session
        {
          BeginDay = DayOfWeek.Thursday,
          EndDay = DayOfWeek.Thursday,
          BeginTime = 0,
          EndTime = 2359,
          TradingDay = DayOfWeek.Thursday
        }
        );
        r.Sessions.Add(new Session
        {
          BeginDay = DayOfWeek.Friday,
          EndDay = DayOfWeek.Friday,
          BeginTime = 0,
          EndTime = 2359,
          TradingDay = DayOfWeek.Friday
        }
        );
        // Persisting the template lets later TradingHours.Get calls find it by name.
        r.SnapShotPersist(true);
      }

      _defaultTradingHours = r;
      return r;
    }

    /// <summary>
    /// An existing master is reused only when it is in rupees and lists NSE; otherwise it is
    /// removed and rebuilt with the current settings.
    /// </summary>
    private static MasterInstrument GetMasterInstrument(string exchange, InstrumentInfo value)
    {
      var instrumentName = value.TradeSymbol;
      var type = InstrumentHelper.ToInstrumentType(value);
      if (type == InstrumentType.Option)
      {
        type = InstrumentType.Stock;
      }

      var r = MasterInstrument.DbGet(instrumentName, type);
      if (r == null)
      {
        r = CreateMasterInstrument(exchange, type, instrumentName);
        r.DbAdd(save: true);
      }
      else if (r.Currency != Currency.IndianRupee || !r.Exchanges.Contains(Exchange.Nse))
      {
        r.DbRemove();
        r = CreateMasterInstrument(exchange, type, instrumentName);
        r.DbAdd(save: true);
      }

      return r;
    }

    private static MasterInstrument CreateMasterInstrument(string exchange, InstrumentType type, string instrumentName)
    {
      var r = new MasterInstrument()
      {
        Currency = Currency.IndianRupee,
        Description = exchange,
        Exchanges = { Exchange.Nse },
        InstrumentType = type,
        Name = instrumentName,
        TradingHours = DefaultTradingHours()
      };
      r.ProviderNames[15] = instrumentName;
      r.Url = new Uri(@"http://nseindia.com");

      // The exchange name is upper-cased first. CDS gets tick 1/400 = 0.0025 and point value 1000;
      // NFO, NSE and NSE_IDX get tick 1/20 = 0.05; any other exchange keeps the defaults.
      switch (exchange.ToUpper())
      {
        case "CDS":
          r.TickSize = 1d / 400d;
          r.PointValue = 1000;
          break;
        case "NFO":
        case "NSE":
        case "NSE_IDX":
          r.TickSize = 1d / 20d;
          break;
      }

      return r;
    }

    /// <summary>
    /// Unlike RemoveInstruments, this matches masters by Id and uses the raw expiry rather than the
    /// trimmed product month.
    /// </summary>
    private static void RemoveInstrument(InstrumentInfo item)
    {
      var tradeSymbol = item.TradeSymbol;
      var type = InstrumentHelper.ToInstrumentType(item);
      if (type == InstrumentType.Option)
      {
        type = InstrumentType.Stock;
      }

      var ret = Instrument.DbGet(tradeSymbol, type, Exchange.Nse, InstrumentHelper.ParseDate(item.Expiry, Formats.DATE), 0, OptionRight.Unknown);
      if (ret != null)
      {
        // The master is removed before the instrument when two or fewer instruments share its Id.
        if (Instrument.All.Count(c => c.MasterInstrument.Id == ret.MasterInstrument.Id) <= 2)
        {
          ret.MasterInstrument.DbRemove();
        }

        ret.DbRemove();
      }
    }
  }
}
