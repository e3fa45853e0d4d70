// Part of the stand-in for the VeltaLia platform (the host program), which is not rebuilt here.
// The interface through which the platform drives a data adapter, and the adapters' base class.
using System;
using VeltaLia.Cbi;
using VeltaLia.Core;
using VeltaLia.Data;
using VeltaLia.NinjaScript;

namespace VeltaLia.Adapter
{
    public interface IAdapter
    {
        void Connect(IConnection connection);

        void Disconnect();

        void SubscribeMarketData(Instrument instrument, Action<MarketDataType, double, long, DateTime, long> callback);

        void UnsubscribeMarketData(Instrument instrument);

        void SubscribeMarketDepth(Instrument instrument, Action<int, string, Operation, MarketDataType, double, long, DateTime> callback);

        void UnsubscribeMarketDepth(Instrument instrument);

        void SubscribeNews();

        void UnsubscribeNews();

        void SubscribeHotlist(Hotlist hotlist, Action callback);

        void UnsubscribeHotlist(Hotlist hotlist);

        void RequestHotlistNames(Action<string[], ErrorCode, string> callback);

        void RequestBars(IBars bars, Action<IBars, ErrorCode, string> callback, IProgress progress);

        void ResolveInstrument(Instrument instrument, Action<Instrument, ErrorCode, string> callback);

        void SubscribeFundamentalData(Instrument instrument, Action<FundamentalDataType, object> callback);

        void UnsubscribeFundamentalData(Instrument instrument);

        void Submit(Order[] orders);

        void Change(Order[] orders);

        void Cancel(Order[] orders);

        void SubscribeAccount(Account account);

        void UnsubscribeAccount(Account account);
    }
}

namespace VeltaLia.NinjaScript.Adapters
{
    public abstract class AdapterBase
    {
        private State _state;

        // Setting the state calls OnStateChange, as the platform does when it moves an adapter on.
        public State State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                OnStateChange();
            }
        }

        protected virtual void OnStateChange()
        {
        }
    }
}
