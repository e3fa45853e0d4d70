/*
 * These tests cover a settings view model opened through a disposable Harness. They check the
 * exchange and instrument lists it loads, and that Continue writes enabled instruments into the
 * platform while dropping switched-off ones. They also check that the filters narrow the found
 * instruments and that the zero-volume flag persists to local settings, along with the app-id
 * masking and email checks. Each test builds its own Harness inside a using block, so that state
 * is disposed when the test ends.
 */
using System;
using System.IO;
using System.Linq;
using CynoLin.Cache;
using CynoLin.Helpers;
using VeltaLia.Cbi;
using Xunit;

namespace CynoLin.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ContinueWritesTheEnabledInstrumentsIntoThePlatformAndReportsConnected()
        {
            using (var h = new Harness())
            {
                var vm = h.OpenSettings();
                // Exchanges come in the order NFO then NSE, so Exchanges[0] below is NFO.
                Assert.Equal(new[] { "NFO", "NSE" }, vm.Exchanges.Select(c => c.Exchange));
                Assert.Equal(Harness.ServerId, vm.ServerId);
                Assert.Equal("ABCD-XXXX-WXYZ", vm.AppId);
                var nfo = vm.Exchanges[0].Instruments.Select(c => c.TradeSymbol).ToList();
                Assert.Contains("NIFTY27MAR25FUT", nfo);
                Assert.Contains("NIFTY27MAR25_22000CE", nfo);
                Assert.Contains("NIFTY_I", nfo);
                Assert.Contains("NIFTY_III", nfo);

                // The returned instruments are checked by index in the same order as the
                // identifiers passed in.
                var instruments = h.Continue(vm, "FUTIDX_NIFTY_MAR", "INFY", "OPTIDX_NIFTY_22000CE");

                Assert.Equal(InstrumentType.Future, instruments[0].MasterInstrument.InstrumentType);
                Assert.Equal("NIFTY27MAR25FUT 03-25", instruments[0].FullName);
                // Pair maps a platform instrument back to its exchange and identifier, so each
                // assertion checks the round trip from identifier to instrument and back.
                Assert.Equal(new[] { "NFO", "FUTIDX_NIFTY_MAR" }, Pair(instruments[0]));
                Assert.Equal(new[] { "NSE", "INFY" }, Pair(instruments[1]));
                Assert.Equal(new[] { "NFO", "OPTIDX_NIFTY_22000CE" }, Pair(instruments[2]));
            }
        }

        /// <summary>
        /// Turns the key/value pair from GetInstrument into a two-element array so Assert.Equal can
        /// compare it with an array literal.
        /// </summary>
        private static string[] Pair(Instrument instrument)
        {
            var pair = InstrumentHelper.GetInstrument(instrument);
            return new[] { pair.Key, pair.Value };
        }

        [Fact]
        public void RefreshKeepsEnabledInstrumentsAndContinueRemovesSwitchedOffOnes()
        {
            using (var h = new Harness())
            {
                var vm = h.OpenSettings();
                h.Continue(vm, "INFY", "FUTIDX_NIFTY_APR", "OPTIDX_NIFTY_22000CE");

                vm.InstrumentSettings.SelectedExchange = vm.Exchanges[0];
                var before = Harness.Find(vm, "FUTIDX_NIFTY_APR");
                vm.RefreshCommand.Execute(null);
                // Refresh completes asynchronously, so the test waits until loading ends and the
                // APR row is a different object, which shows the list was rebuilt.
                Harness.Until(() => !vm.IsLoading && Harness.Find(vm, "FUTIDX_NIFTY_APR") != before);
                // The enabled flag of APR survives the rebuild, while MAR, never chosen in this
                // test, stays off.
                Assert.True(Harness.Find(vm, "FUTIDX_NIFTY_APR").IsEnabled);
                Assert.False(Harness.Find(vm, "FUTIDX_NIFTY_MAR").IsEnabled);

                // A platform list holding two instruments of the option's master.
                var option = Instrument.All.First(c => c.MasterInstrument.Name == "NIFTY27MAR25_22000CE").MasterInstrument;
                // Extra instruments of the same master make the list hold more than one entry tied
                // to it.
                option.CreateInstruments(22000, OptionRight.Call);
                var list = new InstrumentList();
                foreach (var instrument in Instrument.All.Where(c => c.MasterInstrument == option))
                {
                    list.Instruments.Add(instrument);
                }
                InstrumentList.All.Add(list);

                Harness.Find(vm, "INFY").IsEnabled = false;
                Harness.Find(vm, "OPTIDX_NIFTY_22000CE").IsEnabled = false;
                vm.ContinueCommand.Execute(null);
                // The list leaves InstrumentList.All so the test doesn't leave it behind; being
                // empty shows Continue removed the switched-off master's instruments from it.
                InstrumentList.All.Remove(list);
                Assert.Empty(list.Instruments);
                // Masters of switched-off instruments are gone from the store, while the enabled
                // APR future remains.
                Assert.Null(MasterInstrument.DbGet("INFY", InstrumentType.Stock));
                Assert.Null(MasterInstrument.DbGet("NIFTY27MAR25_22000CE", InstrumentType.Stock));
                Assert.NotNull(MasterInstrument.DbGet("NIFTY24APR25FUT", InstrumentType.Future));
            }
        }

        [Fact]
        public void FiltersNarrowTheInstruments()
        {
            using (var h = new Harness())
            {
                var settings = h.OpenSettings().InstrumentSettings;
                // With no filter set, six instruments are found.
                Assert.Equal(6, settings.FindedInstruments.Count);
                Assert.Contains("Far Month Futures", settings.MonthFutures);

                settings.SelectedOptionType = "CE";
                Assert.Equal("OPTIDX_NIFTY_22000CE", Assert.Single(settings.FindedInstruments).Identifier);

                // Clearing drops the CE filter so the expiry filter applies alone, leaving four.
                settings.ClearFilter.Execute(null);
                settings.SelectedExpire = "24APR2025";
                Assert.Equal(4, settings.FindedInstruments.Count);

                // The expiry filter is cleared first so that only the month-future filter narrows
                // the list.
                settings.SelectedExpire = null;
                settings.SelectedMonthFuture = "Near Month Futures";
                Assert.Equal("NIFTY-II", Assert.Single(settings.FindedInstruments).Identifier);

                // SelectAll enables every found instrument, and changing a filter afterwards
                // resets it to false.
                settings.SelectAll = true;
                Assert.True(settings.FindedInstruments.Single().IsEnabled);
                settings.SelectedMonthFuture = null;
                Assert.False(settings.SelectAll);
            }
        }

        [Fact]
        public void ZeroVolumeSettingIsSaved()
        {
            using (var h = new Harness())
            {
                var vm = h.OpenSettings();
                // A temp file left by an earlier save whose replace step failed.
                File.WriteAllText(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\nimbleStreamNTPlugin\\Misc\\localsettings.xml.tmp", "stale");
                // Load reads the value back without an explicit save, so setting the property
                // saves it, even with the stale temp file present.
                vm.FilterZeroVolumeTicks = true;
                Assert.True(LocalSettings.Load().FilterZeroVolumeTicks);
                vm.FilterZeroVolumeTicks = false;
                Assert.False(LocalSettings.Load().FilterZeroVolumeTicks);
            }
        }

        [Fact]
        public void EmailAndAppIdRules()
        {
            // For example, ABCD1234WXYZ keeps its first and last four characters and masks the
            // middle group.
            Assert.Equal("ABCD-XXXX-WXYZ", LicenseInfoHelper.GetHiddenAppId("ABCD1234WXYZ"));
            Assert.True(NimbleMain.IsValidEmail("asha@example.com"));
            Assert.False(NimbleMain.IsValidEmail("asha.example.com"));
            // A null address gives false rather than an exception.
            Assert.False(NimbleMain.IsValidEmail(null));
        }
    }
}
