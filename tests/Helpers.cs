using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pump_Updater.Tests
{
    /// <summary>
    /// Runs the stand-ins from stubs/ and the forms on one UI thread, and writes S-record
    /// files. Each test starts with no port found and stops the pumps it started.
    /// </summary>
    public abstract class Helpers : IDisposable
    {
        static readonly string stubs = FindStubs();
        static readonly BlockingCollection<Action> uiWork = StartUiThread();
        readonly List<Process> pumps = new List<Process>();
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "pump-tests-" + Guid.NewGuid().ToString("N"));

        protected Helpers()
        {
            Directory.CreateDirectory(folder);
            portUSB.Close();
            portUSB.NumPorts = 0;
        }

        public void Dispose()
        {
            portUSB.Close();
            foreach (Process pump in pumps)
            {
                Signal(pump, "CONT");
                Signal(pump, "TERM");
                pump.WaitForExit(5000);
            }
            Directory.Delete(folder, true);
        }

        static string FindStubs()
        {
            for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "stubs", "pump")))
                    return Path.Combine(dir.FullName, "stubs");
            throw new FileNotFoundException("stubs/pump not built");
        }

        /// <summary>Starts pump stand-in number n; its flash file is FlashFile(n).</summary>
        protected Process StartPump(int n)
        {
            Process pump = Process.Start(new ProcessStartInfo(Path.Combine(stubs, "pump"), n + " " + FlashFile(n))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            pump.StandardOutput.ReadLine();
            pumps.Add(pump);
            return pump;
        }

        protected string FlashFile(int n)
        {
            return Path.Combine(folder, "flash" + n + ".bin");
        }

        protected static void Signal(Process process, string signal)
        {
            Process.Start("kill", "-" + signal + " " + process.Id).WaitForExit();
        }

        /// <summary>
        /// Runs the action on the one UI thread that all tests share, as the program has one:
        /// Mono's WinForms posts a BackgroundWorker's events to the first thread that made a form.
        /// </summary>
        protected static void OnUiThread(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                uiWork.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                throw new Exception("On the UI thread: " + error.Message, error);
        }

        static BlockingCollection<Action> StartUiThread()
        {
            BlockingCollection<Action> work = new BlockingCollection<Action>();
            Thread thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return work;
        }

        /// <summary>Processes the form's messages until done() holds; false after 60 s.</summary>
        protected static bool PumpUntil(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds > 60)
                    return false;
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return true;
        }

        protected static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        protected static string Status(PumpUpdateForm form)
        {
            return Get<ToolStripStatusLabel>(form, "toolStripStatusLabel1").Text;
        }

        /// <summary>Chooses a file in the form's Open Update File dialog.</summary>
        protected static void ChooseFile(PumpUpdateForm form, string path)
        {
            OpenFileDialog dialog = Get<OpenFileDialog>(form, "openFileDialogDownload");
            dialog.FileName = path;
            typeof(FileDialog).GetMethod("OnFileOk", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(dialog, new object[] { new System.ComponentModel.CancelEventArgs() });
        }

        /// <summary>Shows the form, opens the file and presses Start Update; returns that button.</summary>
        protected static Button StartUpdate(PumpUpdateForm form, string path)
        {
            form.Show();
            ChooseFile(form, path);
            Button update = Get<Button>(form, "buttonUpdate");
            update.PerformClick();
            return update;
        }

        /// <summary>The Reboot Pump button shows when a run completes, fails or is cancelled.</summary>
        protected static bool RunEnded(PumpUpdateForm form)
        {
            return Get<Button>(form, "buttonReboot").Visible;
        }

        /// <summary>One S-record line of the given type, with its byte count and checksum.</summary>
        protected static string Record(int type, uint address, params byte[] data)
        {
            int addressBytes = "2234023432"[type] - '0';
            List<byte> bytes = new List<byte> { (byte)(addressBytes + data.Length + 1) };
            for (int i = addressBytes - 1; i >= 0; i--)
                bytes.Add((byte)(address >> (8 * i)));
            bytes.AddRange(data);
            bytes.Add((byte)~bytes.Sum(b => b));
            return "S" + type + string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// Writes an S3 file with a header, 32-byte records for each run of (address, length) and
        /// an end record; returns the flash image that it should give, zero in the gaps.
        /// </summary>
        protected byte[] WriteImage(string path, params Tuple<uint, int>[] runs)
        {
            byte[] image = new byte[runs.Max(r => r.Item1 + r.Item2)];
            List<string> lines = new List<string> { Record(0, 0, 0x68, 0x64, 0x72) };
            foreach (Tuple<uint, int> run in runs)
            {
                for (int offset = 0; offset < run.Item2; offset += 32)
                {
                    uint address = run.Item1 + (uint)offset;
                    byte[] data = Enumerable.Range(0, Math.Min(32, run.Item2 - offset)).Select(i => (byte)(address * 7 + i * 13 + 1)).ToArray();
                    data.CopyTo(image, address);
                    lines.Add(Record(3, address, data));
                }
            }
            lines.Add(Record(7, 0));
            File.WriteAllLines(path, lines);
            return image;
        }
    }
}
