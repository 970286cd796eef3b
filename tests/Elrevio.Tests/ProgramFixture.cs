using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using ValleVan;
using Xunit;

namespace Elrevio.Tests
{
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }

    /// <summary>
    /// The program as App starts it: CommonData initialised on a UI thread whose dispatcher runs
    /// Com1's timer, and the meter stand-in on the other end of a socat pty pair.
    /// </summary>
    public sealed class ProgramFixture : IDisposable
    {
        public const string Model = "SP100";
        public const float Measurement = 18.25f;
        public const float Temperature = 24.5f;

        public readonly Dispatcher Ui;
        public readonly string ProgramPort;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "elrevio-tests-" + Guid.NewGuid().ToString("N"));
        private readonly Process _socat;
        private readonly Process _meter;

        public ProgramFixture()
        {
            Dispatcher ui = null;
            ManualResetEvent started = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                ui = Dispatcher.CurrentDispatcher;
                CommonData.Initialize();
                started.Set();
                Dispatcher.Run();
            });
            thread.IsBackground = true;
            thread.Start();
            started.WaitOne();
            Ui = ui;

            Directory.CreateDirectory(_folder);
            ProgramPort = Path.Combine(_folder, "program");
            string meterPort = Path.Combine(_folder, "meter");
            _socat = Process.Start(new ProcessStartInfo("socat", "-d pty,raw,echo=0,link=" + ProgramPort + " pty,raw,echo=0,link=" + meterPort) { UseShellExecute = false });
            Pump(TimeSpan.FromSeconds(10), () => File.Exists(ProgramPort) && File.Exists(meterPort));

            string arguments = string.Join(" ", "MeterStandIn.exe", meterPort, "1", Model, "MO-cm", "18.25", "24.5");
            _meter = Process.Start(new ProcessStartInfo("mono", arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
            var ready = _meter.StandardOutput.ReadLineAsync();
            if (!ready.Wait(15000) || ready.Result != "ready")
                throw new InvalidOperationException("The meter stand-in did not start.");
        }

        /// <summary>
        /// Runs the test body on the UI thread and throws its failure on the caller's.
        /// </summary>
        public void OnUi(Action body)
        {
            // Mono's Dispatcher.Invoke does not return after a nested frame, so the caller
            // waits for its own signal.
            Exception failure = null;
            ManualResetEvent finished = new ManualResetEvent(false);
            Ui.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                try { body(); }
                catch (Exception e) { failure = e; }
                finished.Set();
            }));
            Assert.True(finished.WaitOne(TimeSpan.FromMinutes(1)), "the test body did not end on the UI thread");
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        }

        /// <summary>
        /// Points Com1 at the meter as the main window does and starts it; the values of an earlier
        /// test are cleared first.
        /// </summary>
        internal void StartReading(int slaveAddress, CommonData.ModelList model)
        {
            CommonData.SelectModel = model;
            CommonData.Com1._jallevanCOM.Clear();
            CommonData.Com1.ClearReadRequest();
            CommonData.Com1.SetComSetting(ProgramPort, slaveAddress, model);
            CommonData.Com1.SetReadRequest(JallevanCOM.ReadCommandList.ModelName);
            CommonData.Com1.SetReadRequest(JallevanCOM.ReadCommandList.MeasurementUnit);
            CommonData.Com1.SetReadRequest(JallevanCOM.ReadCommandList.MeasurementValue);
            CommonData.Com1.SetReadRequest(JallevanCOM.ReadCommandList.TemperatureValue);
            CommonData.Com1.Start();
        }

        public void StopReading()
        {
            CommonData.Com1.Stop();
            Pump(TimeSpan.FromSeconds(5), () => !CommonData.IsCommunication);
        }

        /// <summary>
        /// Runs this thread's dispatcher until done answers true or the time is up.
        /// </summary>
        public static void Pump(TimeSpan limit, Func<bool> done)
        {
            DispatcherFrame frame = new DispatcherFrame();
            Stopwatch watch = Stopwatch.StartNew();
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
            timer.Tick += (sender, e) => { if (done() || watch.Elapsed > limit) frame.Continue = false; };
            timer.Start();
            Dispatcher.PushFrame(frame);
            timer.Stop();
        }

        /// <summary>
        /// Logs with SamplingTime 1 for the given time, while the dispatcher runs, and returns the
        /// published file's lines. Files of the same name from earlier runs are removed first.
        /// </summary>
        public static string[] LogFor(TimeSpan time, string name)
        {
            foreach (string old in Directory.GetFiles(CommonData.AppPath, name + "_*.csv"))
                FileManager.DeleteFile(old);
            CommonData.Name = name;
            CommonData.SamplingTime = 1;

            CommonData.LoggingStart();
            Pump(time, () => false);
            CommonData.LoggingStop();

            string published = PublishedFile(name + "_" + CommonData.ModelName + "_" + DateTime.Now.ToString("yyMMdd") + "-01.csv");
            Assert.Equal(FileAttributes.ReadOnly, File.GetAttributes(published) & FileAttributes.ReadOnly);
            return File.ReadAllLines(published, System.Text.Encoding.Default);
        }

        public static string PublishedFile(string fileName)
        {
            string path = Path.Combine(CommonData.AppPath, fileName);
            Pump(TimeSpan.FromSeconds(5), () => File.Exists(path));
            Assert.True(File.Exists(path), fileName + " was not published");
            return path;
        }

        public void Dispose()
        {
            foreach (Process process in new[] { _meter, _socat })
            {
                process.Kill();
                process.WaitForExit(5000);
            }
            Ui.InvokeShutdown();
            Directory.Delete(_folder, true);
        }
    }
}
