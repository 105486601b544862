/*
 * Drives IrwinCommunicatorModel against played instruments attached over FTDI and Bluetooth,
 * covering discovery, connecting, disconnecting, version comparison and streaming. Each test makes
 * its own communicator, connects, and then plays the instrument's side. The communicator's
 * commands are read off the wire with ReadCommand, and lines are written back with Send or with
 * Play, which runs in the background. Events are gathered into lists or blocking collections, and
 * waits are bounded at five seconds so that a hung stream fails the test instead of stalling it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FTD2XX_NET;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using IRwin.Model;
using IRwin.Model.IRwinFiles;
using IRwin.Models.IrwinCommunication;
using Xunit;

namespace IRwin.Tests
{
    public class InstrumentConnectionTests
    {
        /// <summary>
        /// A stream line: "S", one more character, CH4 and CO2 as the hex of their float's bytes
        /// in memory order, and the mode in two hex digits.
        /// </summary>
        private static string StreamLine(float ch4, float co2, int mode)
        {
            // Each of the float's four bytes becomes two uppercase hex digits, so a value gives
            // eight characters. For mode 1 the line is "S1", sixteen hex digits, "01" and CRLF.
            string Hex(float value) => string.Concat(BitConverter.GetBytes(value).Select(b => b.ToString("X2")));
            return $"S1{Hex(ch4)}{Hex(co2)}{mode:X2}\r\n";
        }

        [Fact]
        public async Task FtdiInstrumentIsFoundConnectedAndStreamsReadingsUntilStopped()
        {
            // An extra FTDI device of unknown type is attached so the test can check that
            // discovery leaves it out.
            FTDI.AttachDevice(new FTDI.FT_DEVICE_INFO_NODE { Type = FTDI.FT_DEVICE.FT_DEVICE_UNKNOWN, SerialNumber = "OTHER", Description = "Other" }, new PlayedInstrument().Link);
            var communicator = IrwinCommunicatorModel.NewInstance();
            var found = new List<string>();
            // Each event replaces the list, so found ends up holding the names from the latest
            // discovery.
            communicator.InstancesChanged += (sender, e) => found = e.Instances.Select(i => i.Name).ToList();

            var (instance, instrument) = await PlayedInstrument.ConnectFtdi(communicator, "STREAM");

            Assert.DoesNotContain("Other OTHER", found);
            // Version.ToString keeps two digits in each minor part, so the expected text is
            // "4.05.01" and not "4.5.1".
            Assert.Equal("4.05.01", communicator.Version.ToString());
            Assert.Equal(DeviceStatus.Standby, communicator.Status);

            var readings = new BlockingCollection<TimeValue>();
            communicator.NewStreamData += (sender, e) => readings.Add(e.Data);
            // The task stays pending while readings flow, and the test expects it to end only
            // after the stream is stopped.
            Task streaming = communicator.StartStreamAsync(instance);
            Assert.Equal("STARTSTREAM", instrument.ReadCommand());
            // A line that is no reading is passed over.
            instrument.Send("$DONE\r\nS1NOREADING\r\n");
            bool stopped = false;
            // Mode 1 counts from the measuring modes: bar hole, whose readings are in vol%; EX
            // readings are in %LEL.
            int exMode = (int)IRwin_MODES.IRW_EX - 110;
            // Play sends a bar-hole line and an EX line about every 20 ms until the shared stopped
            // flag is set after STOPSTREAM has been read.
            Task playing = instrument.Play(() => { while (!stopped) { instrument.Send(StreamLine(25000f, 0.4f, 1) + StreamLine(11000f, 0.4f, exMode)); Thread.Sleep(20); } });

            // The line after the one passed over may be lost with it, so the first reading may be
            // either kind.
            var byMode = new Dictionary<string, TimeValue>();
            while (byMode.Count < 2 && readings.TryTake(out TimeValue taken, 5000)) byMode[taken.Mode] = taken;
            Assert.Equal(2, byMode.Count);
            TimeValue reading = byMode[IRWinModes.Get(IRwin_MODES.IRW_BHOLE).Text];
            TimeValue exReading = byMode[IRWinModes.Get(IRwin_MODES.IRW_EX).Text];
            Task stopping = communicator.StopStreamAsync(instance);
            Assert.Equal("STOPSTREAM", instrument.ReadCommand());
            stopped = true;
            await playing;
            // Once the played loop has finished, "$DONE" is sent before awaiting the stop.
            instrument.Send("$DONE\r\n");
            await stopping;

            // WhenAny against a 5 s delay returns the streaming task only if it has finished, so a
            // stream that never ends fails here instead of hanging.
            Assert.Same(streaming, await Task.WhenAny(streaming, Task.Delay(5000)));
            Assert.Equal(25000, reading.Value);
            // The test expects the bar-hole reading of 25000 to be shown as 2.5 in vol%, formatted
            // in the current culture, and the CO2 offset to be shown to one decimal.
            Assert.Equal(2.5.ToString("0.0") + " vol%", reading.ValueWithUnit);
            Assert.Equal(0.4.ToString("0.0"), reading.CO2Offset);
            Assert.Equal(IRWinModes.Get(IRwin_MODES.IRW_BHOLE).Text, reading.Mode);
            Assert.Equal(11000, exReading.Value);
            // Going by this expectation, the EX reading of 11000 is shown as a whole number of
            // %LEL.
            Assert.Equal("25 %LEL", exReading.ValueWithUnit);
            Assert.Equal(IRWinModes.Get(IRwin_MODES.IRW_EX).Text, exReading.Mode);
            // The line's mode read on its own.
            Assert.Equal(exMode, IRwinModel.ParseStreamData(StreamLine(11000f, 0.4f, exMode).Trim(), IRwinModel.SENSORDATAOFFSET.MMODE));
        }

        [Fact]
        public async Task DisconnectWhileStreamingEndsTheStreamAndStaysOffline()
        {
            var communicator = IrwinCommunicatorModel.NewInstance();
            var (instance, instrument) = await PlayedInstrument.ConnectFtdi(communicator, "DISCONNECT");
            var readings = new BlockingCollection<TimeValue>();
            communicator.NewStreamData += (sender, e) => readings.Add(e.Data);
            Task streaming = communicator.StartStreamAsync(instance);
            Assert.Equal("STARTSTREAM", instrument.ReadCommand());
            // One real reading follows the skipped line, so that readings.TryTake can prove the
            // stream was running before the disconnect.
            instrument.Send("$DONE\r\nS1NOREADING\r\n" + StreamLine(25000f, 0.4f, 1));
            Assert.True(readings.TryTake(out _, 5000));

            // The played instrument is set to answer STOPSTREAM, which the disconnect is expected
            // to send while the stream is still active.
            Task answer = instrument.Play(() => instrument.Answer("STOPSTREAM"));
            await communicator.DisconnectAsync(instance);
            await answer;

            // Disconnecting must end the streaming task within 5 s, as well as leaving the
            // instance disconnected and the status Offline.
            Assert.Same(streaming, await Task.WhenAny(streaming, Task.Delay(5000)));
            Assert.False(instance.IsConnected);
            Assert.Equal(DeviceStatus.Offline, communicator.Status);
        }

        [Fact]
        public async Task InstrumentSilentAtTheStreamsStartLeavesStartingStream()
        {
            var communicator = IrwinCommunicatorModel.NewInstance();
            var (instance, instrument) = await PlayedInstrument.ConnectFtdi(communicator, "SILENT");
            var statuses = new BlockingCollection<DeviceStatus>();
            communicator.DeviceStatusChanged += (sender, e) => statuses.Add(e.Status);

            // Not awaited: the fault registered after the report goes to the Faults window's
            // queues, which need WPF.
            _ = communicator.StartStreamAsync(instance);

            Assert.Equal("STARTSTREAM", instrument.ReadCommand());
            // The instrument never answers STARTSTREAM, so the status should first become
            // StartingStream and then change to some other status without further input.
            Assert.True(statuses.TryTake(out DeviceStatus starting, 5000));
            Assert.Equal(DeviceStatus.StartingStream, starting);
            Assert.True(statuses.TryTake(out DeviceStatus after, 5000));
            Assert.NotEqual(DeviceStatus.StartingStream, after);
        }

        [Fact]
        public async Task PairedBluetoothInstrumentIsFoundConnectedAndDisconnected()
        {
            var instrument = new PlayedInstrument();
            var pda = new ClassOfDevice((uint)DeviceClass.PdaComputer);
            BluetoothClient.AttachDevice(new BluetoothDeviceInfo(new BluetoothAddress(1), "IRwin paired", pda, true), instrument.Link);
            // A second device has the same class but is not paired; the single-element assertion
            // below shows that discovery skips it.
            BluetoothClient.AttachDevice(new BluetoothDeviceInfo(new BluetoothAddress(2), "IRwin not paired", pda, false), new PlayedInstrument().Link);
            var communicator = IrwinCommunicatorModel.NewInstance();
            var found = new List<IIrwinInstance>();
            communicator.InstancesChanged += (sender, e) => found = e.Instances.ToList();

            await communicator.DiscoverAsync(BluetoothDiscoveryManager.NewInstance());
            var instance = Assert.Single(found);
            Assert.Equal("IRwin paired", instance.Name);

            // AnswerVersionTwice is played while ConnectAsync runs, and the connect reports the
            // version it returned.
            Task answer = instrument.Play(() => instrument.AnswerVersionTwice("4.01.01"));
            await communicator.ConnectAsync(instance);
            await answer;
            Assert.True(instance.IsConnected);
            Assert.Equal("4.01.01", communicator.Version.ToString());

            await communicator.DisconnectAsync(instance);
            Assert.False(instance.IsConnected);
            Assert.Equal(DeviceStatus.Offline, communicator.Status);
        }

        [Fact]
        public async Task InstrumentThatCannotBeReachedLeavesTheCommunicatorOffline()
        {
            // Neither instance is attached to any device, so connecting to either one fails.
            var unplugged = FtdiIrwinInstance.NewInstance(new FTDI.FT_DEVICE_INFO_NODE { Type = FTDI.FT_DEVICE.FT_DEVICE_232R, SerialNumber = "GONE" });
            var outOfRange = BluetoothIrwinInstance.NewInstance(new BluetoothDeviceInfo(new BluetoothAddress(3), "IRwin gone", new ClassOfDevice((uint)DeviceClass.PdaComputer), true));

            foreach (var instance in new IIrwinInstance[] { unplugged, outOfRange })
            {
                // A fresh communicator is used for each instance, so one failed connect cannot
                // affect the next.
                var communicator = IrwinCommunicatorModel.NewInstance();
                await communicator.ConnectAsync(instance);
                Assert.False(instance.IsConnected);
                Assert.Equal(DeviceStatus.Offline, communicator.Status);
            }
        }

        private class FailingDiscovery : IDiscoveryManager
        {
            /// <summary>
            /// The call throws before it returns any task, so DiscoverAsync has to handle a
            /// synchronous throw as well as a faulted task.
            /// </summary>
            public Task<IEnumerable<IIrwinInstance>> DiscoverInstancesAsync() => throw new InvalidOperationException("Adapter gone.");
        }

        [Fact]
        public async Task FailedSearchLeavesTheCommunicatorReadyToSearchAgain()
        {
            var communicator = IrwinCommunicatorModel.NewInstance();

            await Assert.ThrowsAsync<InvalidOperationException>(() => communicator.DiscoverAsync(new FailingDiscovery()));

            // Searching starts only from Offline.
            Assert.Equal(DeviceStatus.Offline, communicator.Status);
        }

        [Fact]
        public void VersionsCompareByTheNumberOfEachPart()
        {
            // The instrument's version is held against the least supported one, written with
            // leading zeros.
            Assert.True(new IRwinVersion(4, 1, 2) > IRwinVersion.LEAST_SUPPORTED_VERSION);
            // CompareTo returns 0 here, so 4.1.1 equals the least supported version part by part,
            // and 4.1.2 is above it by its last part.
            Assert.Equal(0, new IRwinVersion(4, 1, 1).CompareTo(IRwinVersion.LEAST_SUPPORTED_VERSION));
        }
    }
}
