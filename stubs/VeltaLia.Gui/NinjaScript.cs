// Part of the stand-in for the VeltaLia platform (the host program), which is not rebuilt here.
// Script states, the log, and the bars-ago series the indicators read and write.
using System;
using System.Collections.Generic;
using VeltaLia.Cbi;

namespace VeltaLia.NinjaScript
{
    public enum State
    {
        SetDefaults, Configure, DataLoaded, Historical, Realtime, Terminated
    }

    public enum Calculate
    {
        OnBarClose, OnEachTick, OnPriceChange
    }

    public static class NinjaScript
    {
        public static void Log(string message, LogLevel logLevel)
        {
            Console.WriteLine("[" + logLevel + "] " + message);
        }
    }

    public interface ISeries<T>
    {
        T this[int barsAgo] { get; }
    }

    // Values indexed bars-ago from the current bar; a bar never set reads as default. With a
    // reader, values come from it by absolute bar index instead.
    public class Series<T> : ISeries<T>
    {
        private readonly List<T> _values = new List<T>();
        private readonly Func<int> _currentBar;
        private readonly Func<int, T> _read;

        public Series(Func<int> currentBar, Func<int, T> read = null)
        {
            _currentBar = currentBar;
            _read = read;
        }

        public T this[int barsAgo]
        {
            get
            {
                return GetValueAt(_currentBar() - barsAgo);
            }
            set
            {
                var index = _currentBar() - barsAgo;
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(barsAgo));
                }
                Grow(index + 1);
                _values[index] = value;
            }
        }

        public T GetValueAt(int index)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            if (_read != null)
            {
                return _read(index);
            }
            return index < _values.Count ? _values[index] : default(T);
        }

        internal void Grow(int count)
        {
            while (_values.Count < count)
            {
                _values.Add(default(T));
            }
        }

        internal void Clear()
        {
            _values.Clear();
        }
    }
}
