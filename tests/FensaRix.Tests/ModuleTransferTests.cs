using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using FensaRix.Classes;
using RP1210;
using Xunit;

namespace FensaRix.Tests
{
    public class ModuleTransferTests : Harness
    {
        /// <summary>
        /// A new instance per test, working on that test's copy of the module state.
        /// </summary>
        readonly CyclopsFlashProc flash = new CyclopsFlashProc();

        [Fact]
        public void ConfigParametersRoundTripAndUnknownOnesThrow()
        {
            // Read from the fresh state copy, so every test starts from 1800.
            Assert.Equal(1800, flash.GetConfigParameter("sedan_width"));
            flash.SetConfigParameter("sedan_width", "1850");
            Assert.Equal(1850, flash.GetConfigParameter("sedan_width"));
            // Stored in the module's file as "name value".
            Assert.Contains("sedan_width 1850", File.ReadAllText(StatePath("config.txt")));
            // Assert.Throws needs the exact type Exception; a subclass fails the test.
            Assert.Throws<Exception>(() => flash.GetConfigParameter("no_such_parameter"));
        }

        [Fact]
        public void NamedFilesReadBackByteForByte()
        {
            foreach (string name in new[] { "calib.bin", "config.txt", "param.txt" })
            {
                byte[] response = null;
                Commands.Send(4, name, ref response);
                Assert.Equal(File.ReadAllBytes(StatePath(name)), response);
            }
        }

        [Fact]
        public void CalibrationContainerIsStoredByTheModule()
        {
            byte[] calib = new byte[1000];
            // A fixed seed, so the 1000 bytes are the same on every run.
            new Random(3).NextBytes(calib);
            string local = Path.Combine(Work, "new_calib.bin");
            File.WriteAllBytes(local, calib);
            flash.SetCalibDotBin(local);
            Assert.Equal(calib, File.ReadAllBytes(StatePath("calib.bin")));
        }

        [Fact]
        public void ChecksumIsCrc16Ccitt()
        {
            // The standard check value of CRC-16/CCITT from zero over "123456789".
            Assert.Equal(0x31C3, new Crc16Ccitt(InitialCrcValue.Zeros).ComputeChecksum(System.Text.Encoding.ASCII.GetBytes("123456789")));
        }

        [Fact]
        public void RejectedStartFrameLeavesTheResponseAlone()
        {
            byte[] response = null;
            Commands.Send(9, "x", ref response);
            // A rejected command leaves the caller's response untouched.
            Assert.Null(response);
        }

        RP1210Channel Open(string protocol)
        {
            RP1210Channel channel = new RP1210Device().CreateChannel(1, protocol, 1024, 1024, true);
            Assert.Equal(RP1210ErrorCode.ERR_SUCCESS, channel.Connect());
            // A short blocking timeout lets the read loops check their deadline about every 100
            // ms.
            channel.SetBlockingTimeout(100);
            return channel;
        }

        static List<int> ReadPgns(RP1210Channel channel, int milliseconds)
        {
            List<int> pgns = new List<int>();
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                byte[] frame = new byte[64];
                // Reads shorter than 10 bytes are skipped; bytes 4 to 6 hold the PGN low byte
                // first, so CA FE 00 gives 0xFECA.
                if ((int)channel.Read(ref frame, true) >= 10)
                    pgns.Add(frame[4] | (frame[5] << 8) | (frame[6] << 16));
            }
            return pgns;
        }

        [Fact]
        public void J1939FilterPassesOnlyItsPgn()
        {
            File.WriteAllText(StatePath("dtc_active.txt"), "1234 2 3\n");  // one DTC: DM1 in one frame
            RP1210Channel listener = Open("J1939");
            RP1210Channel other = Open("J1939");
            try
            {
                // A filter discards everything again when it is collected: keep it.
                RP1210Filter filter = listener.CreateFilter(RP1210_FilterType.FILTER_INCLUSIVE, RP1210_J1939FilterType.FILTER_PGN,
                    new byte[] { 0xCA, 0xFE, 0x00 }, 0, 0, 0);
                // The PGN bytes CA FE 00 give 0xFECA, the only value the asserts below allow.
                Assert.NotNull(filter);
                // A frame sent from a second channel; the listener must still see only the
                // filtered PGN.
                other.Write(new byte[] { 0x00, 0xEA, 0x00, 6, 0xF9, 0xE8, 0xC5, 0xFD, 0x00 });
                List<int> pgns = ReadPgns(listener, 1300);
                Assert.NotEmpty(pgns);
                Assert.All(pgns, p => Assert.Equal(0xFECA, p));
                // Keeps the filter reachable up to here.
                GC.KeepAlive(filter);
            }
            finally
            {
                listener.Disconnect();
                other.Disconnect();
            }
        }

        [Fact]
        public void ChannelSettingsTakeEffectOrFail()
        {
            RP1210Channel channel = Open("J1939");
            try
            {
                // Nothing passes, so a blocking read waits the whole timeout.
                channel.Command(RP1210CommandCodes.RP1210_CMD_SET_ALL_FILTER_STATES_TO_DISCARD, null);
                channel.SetBlockingTimeout(1000);
                byte[] frame = new byte[64];
                DateTime start = DateTime.Now;
                channel.Read(ref frame, true);
                // Checks 950 ms rather than 1000 to allow for clock granularity.
                Assert.True(DateTime.Now - start >= TimeSpan.FromMilliseconds(950));

                // The adapter holds 16 filters; it refuses the mask of the 17th.
                List<RP1210Filter> filters = new List<RP1210Filter>();
                for (int i = 0; i < 16; i++)
                    filters.Add(channel.CreateFilter(RP1210_FilterType.FILTER_INCLUSIVE, RP1210_CANFilterAddress.EXTENDED_CAN, new byte[4], new byte[4]));
                Assert.All(filters, Assert.NotNull);
                // The 17th filter comes back as null rather than an exception.
                Assert.Null(channel.CreateFilter(RP1210_FilterType.FILTER_INCLUSIVE, RP1210_CANFilterAddress.EXTENDED_CAN, new byte[4], new byte[4]));
                GC.KeepAlive(filters);
            }
            finally
            {
                channel.Disconnect();
            }
        }

        [Fact]
        public void PeriodicMessageRepeatsUntilStopped()
        {
            RP1210Channel sender = Open("J1939");
            RP1210Channel receiver = Open("J1939");
            try
            {
                RP1210Filter filter = receiver.CreateFilter(RP1210_FilterType.FILTER_INCLUSIVE, RP1210_J1939FilterType.FILTER_PGN, new byte[] { 0x00, 0xFF, 0x00 }, 0, 0, 0);
                RP1210PeriodicMessage periodic = sender.CreatePeriodicMessage(new byte[] { 0x00, 0xFF, 0x00, 6, 0xF9, 0xFF, 1, 2, 3, 4, 5, 6, 7, 8 }, 100);
                Assert.NotNull(periodic);
                // Every 100 ms for 1000 ms gives about 10 frames; 5 to 15 allows for timing.
                Assert.InRange(ReadPgns(receiver, 1000).Count, 5, 15);
                periodic.Stop();
                // Drains frames already queued before the stop.
                ReadPgns(receiver, 200);
                // After the drain, nothing more arrives.
                Assert.Empty(ReadPgns(receiver, 500));
                GC.KeepAlive(filter);
            }
            finally
            {
                sender.Disconnect();
                receiver.Disconnect();
            }
        }
    }
}
