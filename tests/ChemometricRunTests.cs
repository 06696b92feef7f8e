/*
 * Tests that drive the chemometric run view model through navigation and check its rows, its
 * header and the measurements the data engine stores. Each test gets its own TestClient, which
 * Dispose removes again, and Navigate resolves the view model from that client before calling
 * OnNavigatedTo. Rows arrive asynchronously, so tests wait for them with WaitForRows. Rows come
 * from three sources: blank and sample commands, MeasurementCompletedEvent published directly, or
 * stored measurements passed as history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DataStorage.SharedObjects;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Client.Modules.AppBase;
using Pegasus.Client.Modules.ChemometricMethod;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Pegasus.Client.Tests
{
    public class ChemometricRunTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test runs over a fresh
        /// data folder and audit log.
        /// </summary>
        private readonly TestClient _client = new TestClient();

        public void Dispose() => _client.Dispose();

        /// <summary>
        /// The two components round to different places (Protein to 2, DNA to 0), so a test can
        /// tell which component's DecimalPoints was applied to which value.
        /// </summary>
        private static ChemometricMethodData Method() => new ChemometricMethodData
        {
            Method = new ChemometricMethodParametersInfo
            {
                MethodGroupDataId = Guid.NewGuid(),
                MethodName = "Protein mix",
                MeasurementStartWavelength = 220,
                MeasurementEndWavelength = 340,
                QuantComponentList = new List<ComponentInfo>
                {
                    new ComponentInfo { ComponentName = "Protein", DecimalPoints = 2 },
                    new ComponentInfo { ComponentName = "DNA", DecimalPoints = 0 }
                }
            }
        };

        /// <summary>
        /// The view model comes from the client's provider, so it is wired to the same event
        /// aggregator and data engine the test reads.
        /// </summary>
        private ChemometricRunViewModel Navigate(NavigationParameters parameters)
        {
            var vm = _client.Get<ChemometricRunViewModel>();
            vm.OnNavigatedTo(new NavigationContext(nameof(ChemometricRunView), parameters));
            return vm;
        }

        /// <summary>
        /// Waits for at least count rows, polling for up to 10 seconds, and fails with the message
        /// if none arrive.
        /// </summary>
        private static void WaitForRows(ChemometricRunViewModel vm, int count)
        {
            Assert.True(SpinWait.SpinUntil(() => vm.Rows.Count >= count, TimeSpan.FromSeconds(10)), "no measurement arrived");
        }

        [Fact]
        public void BlankThenSampleGiveRowsRoundedToEachComponentsDecimalPoints()
        {
            var method = Method();
            var vm = Navigate(new NavigationParameters { { "SelectedMethod", method } });
            Assert.Equal(new[] { "Protein", "DNA" }, vm.QuantComponentList);
            Assert.Equal("Protein mix", vm.HeaderViewModel.ExperimentName);

            // The blank comes first: it gives a row with no quant values, and the following
            // measurement becomes Sample 1.
            vm.BlankCommand.Execute();
            WaitForRows(vm, 1);
            vm.MeasureCommand.Execute();
            WaitForRows(vm, 2);

            Assert.False(vm.Rows[0].IsSample);
            Assert.Empty(vm.Rows[0].QuantResultValues);
            var sample = vm.Rows[1];
            Assert.Equal("Sample 1", sample.SampleName);
            Assert.Equal("Sample 2", vm.HeaderViewModel.NextSampleName);

            // Both the blank and the sample are stored under the "ChemometricMethod" application
            // type with major type "Chemometrics".
            var stored = _client.Get<IDataEngineClient>().GetMeasurements("ChemometricMethod");
            Assert.Equal(2, stored.Count);
            Assert.All(stored, m => Assert.Equal("Chemometrics", m.ApplicationMajorType));
            var raw = stored[1].QuantResults;
            // The row holds the raw stored values rounded per component, e.g. raw Protein 1.2345
            // shows as 1.23 and raw DNA 6.7 as 7.
            Assert.Equal(new object[] { Math.Round((double)raw["Protein"], 2), Math.Round((double)raw["DNA"], 0) }, sample.QuantResultValues);
            // Guards against an all-zero result, which would pass the rounding check trivially.
            Assert.NotEqual(0.0, (double)sample.QuantResultValues[0]);

            // After navigating away, the component list is cleared, and a further measure must add
            // neither a row nor a stored measurement.
            vm.OnNavigatedFrom(new NavigationContext("PegasusDashboardView", null));
            Assert.Empty(vm.QuantComponentList);
            vm.MeasureCommand.Execute();
            // No row is expected, so there is nothing to poll for; the fixed pause gives a late
            // measurement time to show up before the counts are checked.
            Thread.Sleep(500);
            Assert.Equal(2, vm.Rows.Count);
            Assert.Equal(2, _client.Get<IDataEngineClient>().GetMeasurements("ChemometricMethod").Count);
        }

        [Fact]
        public void MissingComponentShowsZeroAValueThatIsNoDoubleShowsItsTextAndNullStaysNull()
        {
            var method = Method();
            var vm = Navigate(new NavigationParameters { { "SelectedMethod", method } });

            // Publishing the event directly feeds the view model without running a measurement.
            _client.Get<IEventAggregator>().GetEvent<MeasurementCompletedEvent>().Publish(new MeasurementTO
            {
                IsSample = true,
                SampleName = "Serum",
                MethodParametersInfo = method.Method,
                QuantResults = new Dictionary<string, object> { { "Protein", "over range" } }
            });

            WaitForRows(vm, 1);
            // The string result is shown as its text, and DNA, absent from the results, is shown
            // as 0.0.
            Assert.Equal(new object[] { "over range", 0.0 }, vm.Rows[0].QuantResultValues);

            _client.Get<IEventAggregator>().GetEvent<MeasurementCompletedEvent>().Publish(new MeasurementTO
            {
                IsSample = true,
                SampleName = "Serum 2",
                MethodParametersInfo = method.Method,
                QuantResults = new Dictionary<string, object> { { "Protein", null }, { "DNA", 3.0 } }
            });

            WaitForRows(vm, 2);
            // A null result stays null rather than becoming 0.
            Assert.Equal(new object[] { null, 3.0 }, vm.Rows[1].QuantResultValues);
        }

        [Fact]
        public void HistoryShowsStoredRowsInOrderWithTheFirstSamplesComponents()
        {
            var dataEngine = _client.Get<IDataEngineClient>();
            var method = Method().Method;
            var taken = DateTime.Now;
            // Stores a blank then two samples, each one second later than the one before, so the
            // stored order is known.
            foreach (var (name, protein) in new[] { ("Blank", 0.0), ("A", 1.25), ("B", 2.5) })
            {
                dataEngine.SaveMeasurement(new MeasurementTO
                {
                    IsSample = name != "Blank",
                    SampleName = name,
                    ApplicationType = "ChemometricMethod",
                    MeasurementTime = taken = taken.AddSeconds(1),
                    MethodParametersInfo = name == "Blank" ? null : method,
                    QuantResults = name == "Blank" ? new Dictionary<string, object>() : new Dictionary<string, object> { { "Protein", protein }, { "DNA", 7.0 } }
                });
            }

            // Passing stored measurements under the history parameter opens the view as history
            // instead of a live run.
            var vm = Navigate(new NavigationParameters
            {
                { ViewModelBase<ChemometricSpectralData>.HistoryMeasurementsParameter, dataEngine.GetMeasurements("ChemometricMethod") }
            });

            Assert.Equal("ChemometricMethodHistoryProcessor", vm.AppProcessor.GetType().Name);
            Assert.Equal(new[] { "Blank", "A", "B" }, vm.Rows.Select(r => r.SampleName));
            // The components come from sample A, as the first row, the blank, carries no method.
            Assert.Equal(new[] { "Protein", "DNA" }, vm.QuantComponentList);
            // Row A keeps 1.25 and 7.0 unchanged, as neither has more decimals than its component
            // allows.
            Assert.Equal(new object[] { 1.25, 7.0 }, vm.Rows[1].QuantResultValues);
        }
    }
}
