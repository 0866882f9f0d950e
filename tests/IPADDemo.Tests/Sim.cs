/*
 * Hosts the form on the test thread over a temporary pad file and collects the pad's printed calls
 * in Screen. Waits pump the form's messages with DoEvents, since the test thread handles them.
 * Tests run one at a time because Console.Out and the IPAD_DEVICE variable are shared by the whole
 * process.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using UsbApp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IPADDemo.Tests
{
    // The form as Program starts it, on a pad file that the test writes; the pad's screen is read from standard output.
    sealed class Sim : IDisposable
    {
        /// <summary>
        /// Track 1, track 2, an empty track 3 and the MP hex, split at |.
        /// </summary>
        public const string Visa = "card %B4111111111111111^DOE/JOHN^2512101000000000000?|;4111111111111111=25121010000000000?||A1B2C3D4";
        public readonly string Pad = Path.GetTempFileName();
        public readonly IPADSim1 Form;
        private readonly StringWriter screen = new StringWriter();
        private readonly TextWriter stdout = Console.Out;

        public Sim(string product, string status, params string[] actions)
        {
            File.WriteAllLines(Pad, new[] { "mfg MagTek", "product " + product, "serial B0A1C2D3", "firmware 1.05", "build Aug 01 2026",
                "status " + status, "key 0123456789ABCDEFFEDCBA9876543210", "ksn FFFF9876543210E00000" });
            // The action lines follow the settings and are consumed in order across requests and
            // runs.
            File.AppendAllLines(Pad, actions);
            Environment.SetEnvironmentVariable("IPAD_DEVICE", Pad);
            // Redirected before the form is built, so every pad call it makes is captured.
            Console.SetOut(screen);
            Form = new IPADSim1();
            Form.Show();
            Until(() => Text("lbl_sessionState") == "");    // the power-up session is ended
        }

        public string Screen { get { return screen.ToString(); } }

        // lines in a row on the pad's screen
        public static string Lines(params string[] shown)
        {
            // Lines("A", "B") is "IPAD A", NewLine, "IPAD B", NewLine, as Console.WriteLine prints
            // them.
            return "IPAD " + string.Join(Environment.NewLine + "IPAD ", shown) + Environment.NewLine;
        }

        public Control Find(string name)
        {
            return Form.Controls.Find(name, true)[0];
        }

        public string Text(string name)
        {
            return Find(name).Text;
        }

        public void Click(string name)
        {
            ((Button)Find(name)).PerformClick();
        }

        public void Check(string name)
        {
            ((RadioButton)Find(name)).Checked = true;
        }

        public void Until(Func<bool> done, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // done is checked again after the loop, so a condition met on the last pass still
            // counts.
            Assert.True(done(), "timed out; the pad's screen:\n" + Screen);
        }

        public void Dispose()
        {
            Form.Close();
            Console.SetOut(stdout);
            File.Delete(Pad);
        }
    }
}
