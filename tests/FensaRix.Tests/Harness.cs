using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FensaRix.Tests
{
    /// <summary>
    /// Runs each test from the test folder as the program runs from its own: config.ini naming
    /// the SAFESIM stand-in adapter, and the module's state in a fresh copy of stubs/module.
    /// </summary>
    public abstract class Harness : IDisposable
    {
        /// <summary>
        /// Walks up from the test binaries to the folder holding stubs/build.sh.
        /// </summary>
        public static readonly string Root = FindRoot();
        protected readonly string State;
        protected readonly string Work;

        protected Harness()
        {
            // The program reads config.ini from the current directory, so the harness writes it
            // there.
            Work = Directory.GetCurrentDirectory();
            // A unique temp folder per test, so module state changed by one test never reaches
            // another.
            State = Path.Combine(Path.GetTempPath(), "safetrak-" + Guid.NewGuid().ToString("N"));
            CopyFolder(Path.Combine(Root, "stubs", "module"), State);
            // Process-wide; this is sound only because test parallelization is disabled above.
            Environment.SetEnvironmentVariable("SAFETRAK_STATE", State);
            // Overwritten on each construction, so a SetConfig change lasts for one test only.
            File.WriteAllText(Path.Combine(Work, "config.ini"),
                "[CONFIG]\r\nCAN_DriverDll=SAFESIM.dll\r\nCAN_DeviceId=1\r\nCAN_BaudRate=250\r\nLimitedVersion=FULL_VERSION\r\n");
            FensaRix.Classes.Commands.bDebugExitFlag = true;
        }

        public virtual void Dispose()
        {
            SAfeData.Data.Disconnect();
            // Deletion failures are ignored so they cannot fail the test after its asserts.
            try { Directory.Delete(State, true); } catch { }
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // With no such folder above, dir ends as null and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "stubs", "build.sh")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            // File.Copy does not overwrite; the target folder is new, so no name clashes.
            foreach (string f in Directory.GetFiles(from))
                File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from))
                CopyFolder(d, Path.Combine(to, Path.GetFileName(d)));
        }

        protected string StatePath(string name)
        {
            return Path.Combine(State, name);
        }

        protected void SetConfig(string key, string value)
        {
            string ini = Path.Combine(Work, "config.ini");
            // Replaces the value up to the line end; a key absent from the file is not added, and
            // an empty value is allowed.
            File.WriteAllText(ini, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(ini), key + "=[^\r\n]*", key + "=" + value));
        }

        /// <summary>Calls a control's private member, as its button would.</summary>
        protected static object Call(object target, string name, params object[] args)
        {
            MethodInfo m = target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the program's own exception so Assert.Throws sees its exact type.
                throw e.InnerException;
            }
        }

        protected static object Click(object target, string handler)
        {
            return Call(target, handler, target, EventArgs.Empty);
        }

        protected static T Field<T>(object target, string name)
        {
            // A wrong field name makes GetField return null and this line throw
            // NullReferenceException.
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        /// <summary>
        /// Answers the message boxes the program shows, on any thread, in order (the last answer
        /// repeats), and keeps their texts.
        /// </summary>
        protected sealed class Boxes : IDisposable
        {
            public readonly System.Collections.Generic.List<string> Texts = new System.Collections.Generic.List<string>();
            readonly DialogResult[] answers;
            readonly System.Threading.Timer timer;

            public Boxes(params DialogResult[] pAnswers)
            {
                // With no answers given, every box is answered OK.
                answers = pAnswers.Length > 0 ? pAnswers : new[] { DialogResult.OK };
                // Ticks every 50 ms on a thread-pool thread, not the UI thread.
                timer = new System.Threading.Timer(Answer, null, 50, 50);
            }

            void Answer(object state)
            {
                Form[] forms;
                // The collection can change while it is copied from this thread; the tick is
                // skipped and the next one retries.
                try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
                catch (InvalidOperationException) { return; }
                foreach (Form form in forms)
                {
                    // Only forms with a msgbox_text field count as message boxes.
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (text == null || !form.Visible || form.Tag != null)
                        continue;
                    // Marks the box so a later tick neither answers nor records it twice.
                    form.Tag = "answered";
                    DialogResult answer;
                    lock (Texts)
                    {
                        Texts.Add((string)text.GetValue(form));
                        // Count after the add is the box's 1-based number; with answers {Yes, No},
                        // the first box gets Yes and every later one No.
                        answer = answers[Math.Min(Texts.Count, answers.Length) - 1];
                    }
                    // Set on the form's own thread; setting DialogResult closes the modal box.
                    form.BeginInvoke((Action)(() => form.DialogResult = answer));
                }
            }

            public int Count
            {
                get { lock (Texts) return Texts.Count; }
            }

            public void Dispose()
            {
                timer.Dispose();
            }
        }

        /// <summary>Lets the message loop run until the condition holds or the time is up.</summary>
        protected static bool Pump(Func<bool> done, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done() && DateTime.Now < end)
            {
                // Runs the UI loop so BeginInvoke callbacks and worker results reach the controls.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // Checked once more, so a success right at the deadline still counts.
            return done();
        }
    }
}
