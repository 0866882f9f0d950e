/*
 * Checks that the form shows the pad file's settings and status, treats deleting the file as an
 * unplug and writing it back as a plug-in, and ignores the removal of another device. The device
 * monitor notices the file only on its half-second poll, so each change is awaited with Until.
 */
using System.IO;
using System.Reflection;
using IPADLib;
using UsbApp;
using Xunit;

namespace IPADDemo.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void ShowsThePadAndFollowsItsPlug()
        {
            using (Sim sim = new Sim("IPAD 100SC", "51"))
            {
                Assert.Equal(new[] { "MagTek", "IPAD 100SC", "B0A1C2D3", "1.05", "Aug 01 2026" },
                    new[] { sim.Text("lbl_mfg"), sim.Text("lbl_prod"), sim.Text("lbl_serial"), sim.Text("lbl_fwversion"), sim.Text("lbl_build") });
                Assert.True(sim.Find("gb_sig").Visible);
                // Status 51 is read as hex 0x51; the test expects it shown as these three flags,
                // and status 00 later as Authenticated.
                Assert.Equal(new[] { "Idle", "Not Authenticated", "Device Tamper", "No PIN key" },
                    new[] { sim.Text("lbl_devstate"), sim.Text("lbl_notauth"), sim.Text("lbl_error"), sim.Text("lbl_nopinkey") });

                string settings = File.ReadAllText(sim.Pad);
                File.Delete(sim.Pad);
                sim.Until(() => sim.Text("lbl_mfg") == "" && !sim.Find("b_start").Enabled);

                // A new product and status prove that the form reconnects and reads the settings
                // afresh.
                File.WriteAllText(sim.Pad, settings.Replace("IPAD 100SC", "IPAD 100").Replace("status 51", "status 00"));
                sim.Until(() => sim.Text("lbl_prod") == "IPAD 100" && sim.Find("b_start").Enabled);
                Assert.False(sim.Find("gb_sig").Visible);
                Assert.Equal("Authenticated", sim.Text("lbl_notauth"));

                // another USB device is removed: the pad stays connected as it is
                object monitor = typeof(IPADSim1).GetField("devmon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sim.Form);
                // Calls the monitor's private DeviceRemovedEvent delegate directly on this thread,
                // with a path that is not the pad's.
                string shown = sim.Screen;
                ((DeviceRemovedEventHandler)monitor.GetType().GetField("DeviceRemovedEvent", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(monitor))
                    (monitor, new DeviceMonitorEventArgs { device = "another device" });
                Assert.Equal(shown, sim.Screen);
                Assert.True(sim.Find("b_start").Enabled);
            }
        }
    }
}
