// Stand-in for the vendor's client library result types (namespace nimbleStream.DataStream); not
// the real library. Only the members CynoLin reads, plus the request echoes the stand-in fills.
using System;
using System.Collections.Generic;

namespace nimbleStream.DataStream
{
    public enum HistoryType
    {
        None,
        Tick,
        Minute,
        Hourly,
        Daily,
        Weekly,
        Monthly
    }

    public class DS_StringType
    {
        public string Value { get; set; }
    }

    /// <summary>The part of a request that a result echoes back for one exchange.</summary>
    public class DS_ExchangeRequest
    {
        public string Exchange { get; set; }
    }

    /// <summary>The part of a history request that a history result echoes back.</summary>
    public class DS_HistoryRequest
    {
        public string Exchange { get; set; }
        public string InstrumentIdentifier { get; set; }
        public HistoryType Periodicity { get; set; }
    }

    public class DS_AuthenticateResult
    {
        public bool Complete { get; set; }
        public string Message { get; set; }
    }

    public class DS_RequestError
    {
        public string Message { get; set; }
        public int PaketID { get; set; }
    }

    public class DS_ServerInfoResult
    {
        public string ServerID { get; set; }
    }

    public class DS_ExchangesResult
    {
        public List<DS_StringType> Result { get; set; } = new List<DS_StringType>();
    }

    public class DS_InstrumentsResultItem
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public string Expiry { get; set; }
        public string IndexName { get; set; }
        public double StrikePrice { get; set; }
        public string OptionType { get; set; }
        public string Product { get; set; }
        public string ProductMonth { get; set; }
    }

    public class DS_InstrumentsResult
    {
        public DS_ExchangeRequest Request { get; set; } = new DS_ExchangeRequest();
        public List<DS_InstrumentsResultItem> Result { get; set; } = new List<DS_InstrumentsResultItem>();
    }

    public class DS_HistoryOHLCResultItem
    {
        public DateTime LastTradeTime { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public long TradedQty { get; set; }
        public long OpenInterest { get; set; }
    }

    public class DS_HistoryOHLCResult
    {
        public DS_HistoryRequest Request { get; set; } = new DS_HistoryRequest();
        public List<DS_HistoryOHLCResultItem> Result { get; set; } = new List<DS_HistoryOHLCResultItem>();
    }

    public class DS_HistoryTickResultItem
    {
        public DateTime LastTradeTime { get; set; }
        public double LastTradePrice { get; set; }
        public long TradedQty { get; set; }
        public double BuyPrice { get; set; }
        public double SellPrice { get; set; }
    }

    public class DS_HistoryTickResult
    {
        public DS_HistoryRequest Request { get; set; } = new DS_HistoryRequest();
        public List<DS_HistoryTickResultItem> Result { get; set; } = new List<DS_HistoryTickResultItem>();
    }

    public class DS_RealtimeResult
    {
        public string InstrumentIdentifier { get; set; }
        public DateTime LastTradeTime { get; set; }
        public double LastTradePrice { get; set; }
        public long LastTradeQty { get; set; }
        public double BuyPrice { get; set; }
        public long BuyQty { get; set; }
        public double SellPrice { get; set; }
        public long SellQty { get; set; }
        public long OpenInterest { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public long TotalQtyTraded { get; set; }
    }

    public class DS_LastExchangeMessagesResultItem
    {
        public DateTime ServerTime { get; set; }
        public string Exchange { get; set; }
        public string Identifier { get; set; }
        public string Message { get; set; }
    }

    public class DS_LastExchangeMessagesResult
    {
        public DS_ExchangeRequest Request { get; set; } = new DS_ExchangeRequest();
        public List<DS_LastExchangeMessagesResultItem> Result { get; set; } = new List<DS_LastExchangeMessagesResultItem>();
    }

    public class DS_LastMarketMessagesResultItem
    {
        public DateTime ServerTime { get; set; }
        public string Exchange { get; set; }
        public string SessionID { get; set; }
        public string MarketType { get; set; }
    }

    public class DS_LastMarketMessagesResult
    {
        public DS_ExchangeRequest Request { get; set; } = new DS_ExchangeRequest();
        public List<DS_LastMarketMessagesResultItem> Result { get; set; } = new List<DS_LastMarketMessagesResultItem>();
    }

    public class DS_ApplicationAccessResult
    {
        public string UserName { get; set; }
        public string UserEmail { get; set; }
        public string PhoneNumber { get; set; }
        public bool Enabled { get; set; }
        public bool Activated { get; set; }
        public bool Premium { get; set; }
        public DateTime LicenseExpiration { get; set; }
        public string StreamAPIEndpoint { get; set; }
        public string StreamAPIKey { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class DS_RegisterApplicationResult
    {
        public string Message { get; set; }
    }

    public class DS_DeactivateApplicationResult
    {
        public string Message { get; set; }
    }

    /// <summary>Never sent by the stand-in server; the type exists for CynoLin's handler.</summary>
    public class DS_LimitationResult
    {
    }

    /// <summary>Never sent by the stand-in server; the type exists for CynoLin's handler.</summary>
    public class DS_LastQuoteResult
    {
    }

    /// <summary>Never sent by the stand-in server; the type exists for CynoLin's handler.</summary>
    public class DS_LastQuoteArrayResult
    {
    }
}
