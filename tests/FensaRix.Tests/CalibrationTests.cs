using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using FensaRix.Classes;
using FensaRix.Controls;
using Xunit;

namespace FensaRix.Tests
{
    /// <summary>
    /// Each test gets its own folder under Work, deleted with everything in it on Dispose.
    /// </summary>
    public class CalibrationTests : Harness
    {
        readonly CyclopsFlashProc flash = new CyclopsFlashProc();
        readonly string Folder;

        public CalibrationTests()
        {
            // A fresh GUID keeps runs from seeing each other's files.
            Folder = Path.Combine(Work, "cal-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
        }

        public override void Dispose()
        {
            Directory.Delete(Folder, true);
            base.Dispose();
        }

        void AssertSame(string name)
        {
            Assert.Equal(File.ReadAllBytes(StatePath(name)), File.ReadAllBytes(Path.Combine(Folder, name)));
        }

        [Fact]
        public void SaveThreeAndFourFilesByteForByte()
        {
            // A longer file already in place proves the save replaces it rather than leaving old
            // bytes at the end.
            File.WriteAllBytes(Path.Combine(Folder, "calib.bin"), new byte[5000]);  // a longer old file
            using (Boxes boxes = new Boxes())
            {
                flash.SaveCurrentThreeToFile(Folder);
                Assert.Equal(new[] { "Saved calib.bin", "Saved config.txt", "Saved param.txt" }, boxes.Texts);
            }
            AssertSame("calib.bin");
            AssertSame("config.txt");
            AssertSame("param.txt");
            // The three-file save must not write ldatprms.txt. Only the four-file save does.
            Assert.False(File.Exists(Path.Combine(Folder, "ldatprms.txt")));
            using (Boxes boxes = new Boxes())
                flash.SaveCurrentFourToFile(Folder);
            AssertSame("ldatprms.txt");
        }

        [Fact]
        public void WriteFromFileSendsWhatIsAnsweredYes()
        {
            File.WriteAllText(Path.Combine(Folder, "calib.bin"), "new calibration");
            File.WriteAllText(Path.Combine(Folder, "config.txt"), "sedan_width 2000\n");
            File.WriteAllText(Path.Combine(Folder, "param.txt"), "lane_model 3\n");
            string config = File.ReadAllText(StatePath("config.txt"));
            // Answers are given in order: yes to calib.bin, OK to its notice, no to config.txt,
            // yes to param.txt, then OK.
            using (Boxes boxes = new Boxes(DialogResult.Yes, DialogResult.OK, DialogResult.No, DialogResult.Yes, DialogResult.OK))
            {
                flash.SaveCurrentThreeToSafeTrak(Folder);
                Assert.Equal("Would you like to write the calib.bin File", boxes.Texts[0]);
                Assert.Equal("calib.bin sent to safetrak", boxes.Texts[1]);
            }
            AssertSame("calib.bin");
            AssertSame("param.txt");
            // config.txt was answered no, so the module's copy stays as it was.
            Assert.Equal(config, File.ReadAllText(StatePath("config.txt")));
        }

        [Fact]
        public void CancelOrMissingFilesSendNothing()
        {
            byte[] calib = File.ReadAllBytes(StatePath("calib.bin"));
            File.WriteAllText(Path.Combine(Folder, "calib.bin"), "new calibration");
            // Cancel at the first question ends the run. Only one box appears and calib.bin is not
            // sent.
            using (Boxes boxes = new Boxes(DialogResult.Cancel))
            {
                flash.SaveCurrentFourToSafeTrak(Folder);
                Assert.Single(boxes.Texts);
            }
            Assert.Equal(calib, File.ReadAllBytes(StatePath("calib.bin")));
            // Without calib.bin there is nothing to ask about, so no box appears at all.
            File.Delete(Path.Combine(Folder, "calib.bin"));
            using (Boxes boxes = new Boxes())
            {
                flash.SaveCurrentFourToSafeTrak(Folder);
                Assert.Empty(boxes.Texts);
            }
        }

        [Fact]
        public void EditCalibrationRunsCalpickThroughIpMonitor()
        {
            byte[] calib = File.ReadAllBytes(StatePath("calib.bin"));
            // IP_Monitor starts calpick.exe from the program's folder: here the test host's.
            string calpick = Path.Combine(Application.StartupPath, "calpick.exe");
            File.Copy(Path.Combine(Work, "calpick.exe"), calpick, true);
            using (ucCalibration calibration = new ucCalibration())
            {
                // Reading Handle forces the window to be created, so work finishing on another
                // thread has a control to update.
                IntPtr handle = calibration.Handle;
                Click(calibration, "bnEditCal_Click");
                Assert.False(calibration.bnEditCal.Enabled);
                // The button stays disabled for the whole edit and comes back when calpick ends,
                // within 60 s here.
                Assert.True(Pump(() => calibration.bnEditCal.Enabled, 60000));
                Assert.StartsWith("Calibration - ", Field<GroupBox>(calibration, "gbCalibration").Text);
            }
            File.Delete(calpick);
            Pump(() => false, 2000);  // the module reboots after the new calibration
            // calpick puts the bottom of the lane box at 7/8 of the 480-row picture.
            Assert.Contains("dcblr 420", File.ReadAllText(StatePath("config.txt")));
            Assert.NotEqual(calib, File.ReadAllBytes(StatePath("calib.bin")));
        }

        [Fact]
        public void CalibrationFileIsReadBackAndMissingFilesAreNotMade()
        {
            Assert.Equal(File.ReadAllBytes(StatePath("calib.bin")), flash.GetCalibDotBinAsByteArray());
            string missing = Path.Combine(Folder, "missing.bin");
            // Reading a missing file must throw IOException and must not create the file.
            Assert.Throws<IOException>(() => File32.ReadAllBytes(missing));
            Assert.Throws<IOException>(() => File32.ReadAllLines(missing));
            Assert.False(File.Exists(missing));
        }

        [Fact]
        public void EditWithoutCalpickEndsAndGivesTheButtonBack()
        {
            File.Delete(Path.Combine(Application.StartupPath, "calpick.exe"));
            using (ucCalibration calibration = new ucCalibration())
            {
                IntPtr handle = calibration.Handle;
                Click(calibration, "bnEditCal_Click");
                Assert.True(Pump(() => calibration.bnEditCal.Enabled, 30000));
                Assert.Equal("Calibration - Unable to run calPick.exe.", Field<GroupBox>(calibration, "gbCalibration").Text);
            }
        }

        /// <summary>
        /// Starts IP_Monitor with a calpick.exe that only waits the given seconds, and connects in
        /// its place.
        /// </summary>
        Stream Monitor(IP_Monitor monitor, int seconds, out TcpClient client)
        {
            string calpick = Path.Combine(Application.StartupPath, "calpick.exe");
            File.WriteAllText(calpick, "#!/bin/sh\nexec sleep " + seconds + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + calpick).WaitForExit();
            monitor.OnStatusChange += (s, e) => { };
            monitor.Start();
            client = new TcpClient();
            DateTime end = DateTime.Now.AddSeconds(20);
            while (true)
            {
                // This retries until the monitor is listening. After 20 s the last SocketException
                // is rethrown.
                try { client.Connect(IPAddress.Loopback, 44793); break; }
                catch (SocketException) { if (DateTime.Now > end) throw; System.Threading.Thread.Sleep(100); }
            }
            // A missing reply fails the read after 10 s instead of hanging the test.
            client.ReceiveTimeout = 10000;
            return client.GetStream();
        }

        static void Write(Stream net, params int[] values)
        {
            foreach (int v in values)
                net.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4);
        }

        static int ReadInt(Stream net)
        {
            int v = 0;
            for (int i = 0; i < 4; i++)
                v = (v << 8) | net.ReadByte();
            return v;
        }

        static string ReadString(Stream net)
        {
            // A string reply is a type byte 1, a 4-byte length, then that many ASCII bytes.
            Assert.Equal(1, net.ReadByte());
            byte[] text = new byte[ReadInt(net)];
            for (int i = 0; i < text.Length; i++)
                text[i] = (byte)net.ReadByte();
            return System.Text.Encoding.ASCII.GetString(text);
        }

        [Fact]
        public void IpMonitorAnswersWholeAndEndsWhenTheToolLeaves()
        {
            IP_Monitor monitor = new IP_Monitor();
            bool woken = false;
            monitor.OnWakeup += (s, e) => woken = true;
            TcpClient client;
            Stream net = Monitor(monitor, 3, out client);

            // A header split across two writes.
            net.Write(new byte[] { 0, 0 }, 0, 2);
            System.Threading.Thread.Sleep(200);
            net.Write(new byte[] { 4, 0xD1 }, 0, 2);
            Assert.Equal(0, ReadInt(net));
            ReadString(net);
            Assert.Equal(1450, ReadInt(net));

            // The picture arrives whole, though the tool reads it late.
            for (int i = 0; i < 4; i++) ReadInt(net);
            Write(net, 0x4D3);
            // The delay makes the picture reply wait while the tool is not reading.
            System.Threading.Thread.Sleep(3000);
            Assert.Equal(0, ReadInt(net));
            for (int i = 0; i < 3; i++) ReadInt(net);
            List<byte> jpeg = new List<byte>();
            // Bytes are read up to the JPEG end marker FF D9. A closed stream fails the test
            // instead of looping.
            while (jpeg.Count < 2 || jpeg[jpeg.Count - 2] != 0xFF || jpeg[jpeg.Count - 1] != 0xD9)
            {
                int b = net.ReadByte();
                Assert.NotEqual(-1, b);
                jpeg.Add((byte)b);
            }
            using (System.Drawing.Image picture = System.Drawing.Image.FromStream(new MemoryStream(jpeg.ToArray())))
                Assert.Equal(752, picture.Width);

            // Values that arrive a byte at a time are stored whole.
            Write(net, 0x4D2);
            Assert.Equal(0, ReadInt(net));
            string folder = ReadString(net).Replace('\\', '/');
            File.Copy(StatePath("calib.bin"), Path.Combine(folder, "calib.bin"), true);
            MemoryStream values = new MemoryStream();
            // 14 values make 56 bytes, sent one per write with a flush after each.
            Write(values, 0, 1500, 10, 1800, 421, 100, 421, 650, 401, 240, 300, 240, 500, 250);
            foreach (byte b in values.ToArray())
            {
                net.WriteByte(b);
                net.Flush();
            }
            Assert.Equal(0, ReadInt(net));
            Assert.Contains("dcblr 421", File.ReadAllText(StatePath("config.txt")));

            // The tool closes without the exit command: the session ends, the port is free.
            client.Close();
            // Closing the client must end the session without the exit command.
            Assert.True(Pump(() => !monitor.IsAlive, 10000));
            Assert.True(Pump(() => woken, 10000));

            // The exit command ends the next session the same way, once the module has booted.
            Pump(() => false, 2000);
            monitor = new IP_Monitor();
            net = Monitor(monitor, 30, out client);
            Write(net, 0x4D4);
            // -1 means the monitor closed the connection in reply to 0x4D4.
            Assert.Equal(-1, net.ReadByte());
            Assert.False(monitor.IsAlive);
            // The port can be bound again only once the monitor has released it.
            TcpListener again = new TcpListener(IPAddress.Loopback, 44793);
            Assert.True(Pump(() =>
            {
                try { again.Start(); again.Stop(); return true; }
                catch (SocketException) { return false; }
            }, 5000));
            client.Close();
            File.Delete(Path.Combine(Application.StartupPath, "calpick.exe"));
        }
    }
}
