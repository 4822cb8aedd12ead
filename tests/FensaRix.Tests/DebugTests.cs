using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using FensaRix.Classes;
using FensaRix.Controls;
using RP1210;
using Xunit;

namespace FensaRix.Tests
{
    public class DebugTests : Harness
    {
        readonly ucDebug debug = new ucDebug();

        TextBox Command
        {
            get { return Field<TextBox>(debug, "txtCommand"); }
        }

        string Log
        {
            get { return Field<RichTextBox>(debug, "txtLog").Text; }
        }

        void Key(Keys key)
        {
            // 0x0101 is WM_KEYUP. The key code goes in wParam.
            Message m = Message.Create(IntPtr.Zero, 0x0101, (IntPtr)(int)key, IntPtr.Zero);
            object[] args = { m };
            // ProcessKeyPreview is protected, so it is reached through reflection, as the form
            // would do when forwarding the key.
            debug.GetType().GetMethod("ProcessKeyPreview", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(debug, args);
        }

        /// <summary>Types the text and Enter, and waits until the run is over.</summary>
        void Type(string text)
        {
            // The trailing newline is required. LineWithoutBreakIsRefused shows the same line
            // without it is refused.
            Command.Text = text + "\n";
            Key(Keys.Return);
            // The command box stays disabled while a run is going, so its return to enabled marks
            // the end.
            Assert.True(Pump(() => Command.Enabled, 10000));
        }

        [Fact]
        public void CommandsAndRepliesAppearInTheLog()
        {
            Type("set config sedan_width 1777");
            Type("get config sedan_width");
            // Line endings are normalised to CRLF, with doubled CRs folded back, so the match
            // ignores which ending the log used.
            Assert.Contains("=>get config sedan_width\r\n1777", Log.Replace("\n", "\r\n").Replace("\r\r", "\r"));
            Type("calNudge o 10");
            Assert.Contains("nudge_warning = 10", Log);
        }

        [Fact]
        public void UnknownCommandIsAnsweredButNotKeptInTheHistory()
        {
            Type("get config sedan_height");
            Type("bogus");
            Assert.Contains("Invalid command", Log);
            // Only the earlier command was kept, so Up recalls it and Down has nothing newer to
            // show.
            Key(Keys.Up);
            Assert.Equal("get config sedan_height", Command.Text);
            Key(Keys.Down);
            Assert.Equal("get config sedan_height", Command.Text);
        }

        [Fact]
        public void ScriptRunsLineByLineWithItsSleep()
        {
            string script = Path.Combine(Work, "test.Spt");
            File.WriteAllText(script, "get config sedan_height\n@sleep 500\nget config camera_vertical_fov\n");
            debug.FileNameRequest += (s, e) => e.PathAndFileName = script;
            DateTime start = DateTime.Now;
            Click(debug, "bnLoadScript_Click");
            Assert.True(Pump(() => Command.Enabled, 10000));
            // The @sleep line must actually hold the script for at least 500 ms.
            Assert.True(DateTime.Now - start >= TimeSpan.FromMilliseconds(500));
            // The reply to the first line must come before the reply to the last.
            Assert.True(Log.IndexOf("1450") < Log.IndexOf("341"));
        }

        [Fact]
        public void CancelEndsTheScript()
        {
            string script = Path.Combine(Work, "cancel.Spt");
            File.WriteAllText(script, "@sleep 1000\nset config sedan_height 1\n");
            debug.FileNameRequest += (s, e) => e.PathAndFileName = script;
            Click(debug, "bnLoadScript_Click");
            using (Boxes boxes = new Boxes())
            {
                Click(debug, "bnCancel_Click");
                Assert.StartsWith("Problem with CAN input/output", boxes.Texts[0]);
            }
            Assert.Contains("Command Cancelled", Log);
            // A new run that is still going when the cancelled one wakes: the old worker sends
            // no more.
            Type("@sleep 1500");
            System.Threading.Thread.Sleep(500);
            // The set after the cancelled sleep was never sent, so sedan_height keeps its value.
            Assert.Contains("sedan_height 1450", File.ReadAllText(StatePath("config.txt")));
        }

        [Fact]
        public void FailedSendEndsTheRun()
        {
            // A bad device id makes the first send fail. The run ends, so its later set is never
            // sent, even after the id is restored.
            SetConfig("CAN_DeviceId", "x");
            Type("get config sedan_width\n@sleep 300\nset config sedan_height 1");
            System.Threading.Thread.Sleep(600);
            SetConfig("CAN_DeviceId", "1");
            Type("get config dcblr");
            System.Threading.Thread.Sleep(500);
            Assert.Contains("sedan_height 1450", File.ReadAllText(StatePath("config.txt")));
        }

        [Fact]
        public void LineWithoutBreakIsRefused()
        {
            using (Boxes boxes = new Boxes())
            {
                Command.Text = "get config sedan_width";
                Key(Keys.Return);
                Assert.True(Pump(() => Command.Enabled && boxes.Count > 0, 10000));
                Assert.Equal("Debug Command Entered Incorrectly!!", boxes.Texts[0]);
            }
        }

        [Fact]
        public void ClearEmptiesTheLogAndLoggingRecordsCommands()
        {
            debug.EnableLog();
            Type("get config dcblr");
            Assert.Contains("Command: get config dcblr", File.ReadAllText(Path.Combine(Work, "Fensarix_Log", "Debug_Tab_Log.txt")));
            Click(debug, "bnClearLog_Click");
            Assert.Equal("", Log);
            SetConfig("CAN_DriverDll", "NOSUCH.dll");
            Type("get config dcblr");
            Assert.Contains("Unable to connect to J1939 bus", File.ReadAllText(Path.Combine(Work, "Fensarix_Log", "Debug_Tab_Log.txt")));
        }

        [Fact]
        public void ReplyOverOneBlockArrivesWhole()
        {
            // 150000 bytes cycling A to Z, far more than one block.
            byte[] big = new byte[150000];
            for (int i = 0; i < big.Length; i++)
                big[i] = (byte)('A' + i % 26);
            File.WriteAllBytes(StatePath("big.txt"), big);
            byte[] reply = null;
            RP1210Channel channel = null;
            Commands.SendCmdViaCAN(1, Encoding.ASCII.GetBytes("cat big.txt"), ref reply, ref channel);
            Assert.Equal(big, reply);

            File.WriteAllBytes(StatePath("empty.txt"), new byte[0]);
            System.Threading.Thread worker = new System.Threading.Thread(() => Commands.SendCmdViaCAN(1, Encoding.ASCII.GetBytes("cat empty.txt"), ref reply, ref channel));
            worker.Start();
            bool ended = worker.Join(5000);
            Commands.bDebugExitFlag = false;  // lets a worker that waits on end
            worker.Join();
            // An empty reply must end the call within 5 s and come back as an empty array.
            Assert.True(ended);
            Assert.Empty(reply);
        }
    }
}
