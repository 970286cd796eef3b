/*
 * Reading tests run against the MeterStandIn process on the other end of the fixture's pty pair.
 * CommonData's calls run on the fixture's UI thread through OnUi, because Com1's timer runs on
 * that dispatcher. The tests cover a live read filling CommonData, a wrong slave address timing
 * out until the model search moves on, logging while readings arrive, and the error codes the
 * JallevanCOM driver reports on its own.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using ValleVan;
using Xunit;

namespace Elrevio.Tests
{
    [Collection("Program")]
    public class MeterReadingTests
    {
        private readonly ProgramFixture _program;

        public MeterReadingTests(ProgramFixture program)
        {
            _program = program;
        }

        private static bool MeterValuesRead()
        {
            // Pump stops early only when all four values match and no error code is set.
            return CommonData.ModelName == ProgramFixture.Model && CommonData.MeasurementUnit == "MΩ-cm"
                && CommonData.MeasurementValue == ProgramFixture.Measurement && CommonData.TemperatureValue == ProgramFixture.Temperature
                && CommonData.CommunicationErrorCode == 0;
        }

        [Fact]
        public void ReadsTheMeterLive()
        {
            // Pump pushes a frame on the current thread, so the body must run on the thread whose
            // dispatcher drives Com1.
            _program.OnUi(() =>
            {
                _program.StartReading(1, CommonData.ModelList.SPSeries);
                // Pump also returns after 15 s without success; the assertions then show which
                // value is wrong.
                ProgramFixture.Pump(TimeSpan.FromSeconds(15), MeterValuesRead);

                Assert.Equal(ProgramFixture.Model, CommonData.ModelName);
                Assert.Equal("MΩ-cm", CommonData.MeasurementUnit);
                Assert.Equal(ProgramFixture.Measurement, CommonData.MeasurementValue);
                Assert.Equal(ProgramFixture.Temperature, CommonData.TemperatureValue);
                Assert.True(CommonData.IsCommunication);
                Assert.Equal(0, CommonData.CommunicationErrorCode);

                // StopReading waits up to 5 s for IsCommunication to clear.
                _program.StopReading();
                Assert.False(CommonData.IsCommunication);
            });
        }

        [Fact]
        public void NoAnswerTimesOutAfterTheRetriesAndMovesTheModelSearchOn()
        {
            _program.OnUi(() =>
            {
                int failures = 0;
                CommonData.ModelList? modelAtError = null;
                MyEventHandler completed = () =>
                {
                    failures++;
                    // Records the model that is selected when a nonzero error code is first seen.
                    if (CommonData.CommunicationErrorCode != 0 && modelAtError == null)
                        modelAtError = CommonData.SelectModel;
                };
                CommonData.Com1.Completed += completed;
                // The stand-in answers slave 1 only.
                _program.StartReading(2, CommonData.ModelList.SCSeries);
                // Pump checks its condition every 50 ms, so failures counts every Completed event
                // raised until that check.
                ProgramFixture.Pump(TimeSpan.FromSeconds(20), () => modelAtError != null);
                CommonData.Com1.Completed -= completed;
                _program.StopReading();

                // Starting from SCSeries, the search has moved on to SGSeries by the time of the
                // first error.
                Assert.Equal(CommonData.ModelList.SGSeries, modelAtError);
                Assert.Equal(5, failures);
                // 1022 is the same value as RECEIVE_TIMEOUT in SANModbusRTU.
                Assert.Equal(1022, CommonData.CommunicationErrorCode);
                Assert.Equal(" Receive timeout ", CommonData.GetErrorMessage());
            });
        }

        [Fact]
        public void RowsLoggedWhileReadingCarryTheMeterValues()
        {
            _program.OnUi(() =>
            {
                _program.StartReading(1, CommonData.ModelList.SPSeries);
                ProgramFixture.Pump(TimeSpan.FromSeconds(15), MeterValuesRead);
                // Com1 keeps reading during logging, so the rows take live values.
                string[] lines = ProgramFixture.LogFor(TimeSpan.FromSeconds(2.5), "Live");
                _program.StopReading();

                string[] row = lines.Last().Split(',');
                // Column 0 is the time; the next four are measurement, unit, temperature and
                // temperature unit.
                Assert.Equal(new[] { "18.250", "MΩ-cm", "24.5", "℃" }, row.Skip(1).Take(4));
            });
        }

        [Fact]
        public void TheDriverReportsEachFailureWithItsCode()
        {
            // The driver is used on its own, outside CommonData and off the UI thread; a
            // BlockingCollection takes the codes from whatever thread raises Completed.
            JallevanCOM meter = new JallevanCOM();
            meter.ReceiveWaitIntervalTime = 10;
            meter.CommunicationTimeout = 500;
            BlockingCollection<int> codes = new BlockingCollection<int>();
            meter.Completed += code => codes.Add(code);
            int received;

            // An empty port name is rejected by the property setter.
            Assert.Equal(1000, meter.Connect("", 9600, Parity.None, 8, StopBits.Two));
            Assert.Equal(1011, meter.Connect(_program.ProgramPort + "-missing", 9600, Parity.None, 8, StopBits.Two));
            // A request without an open port is reported through Completed with 1010, not thrown.
            meter.Request(1, JallevanCOM.ReadCommandList.ModelName);
            Assert.True(codes.TryTake(out received, 5000));
            Assert.Equal(1010, received);

            Assert.Equal(0, meter.Connect(_program.ProgramPort, 9600, Parity.None, 8, StopBits.Two));
            // A second Connect on an already open port returns 1012.
            Assert.Equal(1012, meter.Connect(_program.ProgramPort, 9600, Parity.None, 8, StopBits.Two));
            // The meter has no register 0x0100: its exception reply carries illegal data address.
            meter.Request(1, 0x03, 0x0100, 1);
            Assert.True(codes.TryTake(out received, 5000));
            Assert.Equal(2, received);
            // IsBusy clears only after the handlers return.
            Assert.True(SpinWait.SpinUntil(() => !meter.IsBusy, 5000));
            meter.Request(1, JallevanCOM.ReadCommandList.MeasurementValue);
            Assert.True(codes.TryTake(out received, 5000));
            Assert.Equal(0, received);
            // DataBlock holds the decoded value after a successful read.
            Assert.Equal(ProgramFixture.Measurement, meter.DataBlock.MeasurementValue);
            meter.Disconnect();
        }
    }
}
