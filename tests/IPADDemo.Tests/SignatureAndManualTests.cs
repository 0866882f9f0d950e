/*
 * Checks signature capture, which writes temp.cap and draws in sigpanel, and manual card entry,
 * which must yield a masked Financial card and a PIN block.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace IPADDemo.Tests
{
    public class SignatureAndManualTests
    {
        [Fact]
        public void CaptureDrawsTheSignatureWithItsPenLiftAndWritesItsPoints()
        {
            using (Sim sim = new Sim("IPAD 100SC", "00", "sig 10,10 50,40 0,255 60,10 90,40"))
            {
                File.Delete(".\\temp.cap");
                sim.Click("b_sigcap");
                sim.Until(() => File.Exists(".\\temp.cap") && sim.Find("b_sigcap").Enabled && sim.Find("b_start").Enabled);
                // The points parse as byte pairs 10,10 50,40 0,255 60,10 90,40; each later line
                // adds its change from the previous point, e.g. 50-10, 40-10 gives 40, 30.
                Assert.Equal(new[] { "10, 10", "50, 40  ---  40, 30", "0, 255  ---  -50, 215", "60, 10  ---  60, -245", "90, 40  ---  30, 30" },
                    File.ReadAllLines(".\\temp.cap"));
                using (Bitmap shown = new Bitmap(256, 128))
                {
                    sim.Find("sigpanel").DrawToBitmap(shown, new Rectangle(0, 0, 256, 128));
                    // Each probe sits on a segment at its x: (10,10)-(50,40) passes (30,25), and
                    // (50,40)-(60,10) would pass (55,25), so background there shows that no line
                    // joins the two strokes.
                    Assert.Equal(Color.White.ToArgb(), shown.GetPixel(30, 25).ToArgb());       // first stroke
                    Assert.Equal(Color.SlateGray.ToArgb(), shown.GetPixel(55, 25).ToArgb());   // across the pen lift
                    Assert.Equal(Color.White.ToArgb(), shown.GetPixel(75, 25).ToArgb());       // second stroke
                }
            }
        }

        [Fact]
        public void ManualEntryIsAFinancialCardWithItsPinBlock()
        {
            using (Sim sim = new Sim("IPAD 100SC", "00", "manual 4111111111111111 2512", "pin 1234"))
            {
                sim.Click("b_manual");
                sim.Until(() => sim.Screen.Contains("IPAD Display MSG_THANKYOU") && sim.Find("b_manual").Enabled);
                Assert.Contains(Sim.Lines("RequestManualCardData", "RequestPIN PIN_ENTRY", "Display MSG_THANKYOU"), sim.Screen);
                Assert.Equal("Financial", sim.Text("lbl_cardtype"));
                // The space in the manual line becomes =, and the PAN keeps its first six and last
                // four digits: 411111 000000 1111.
                Assert.Equal(";4111110000001111=2512?", sim.Text("lbl_trk2"));
                Assert.Equal("av21dJAcaa6bA++ezlw9Cmwjv0Rp8o4B", sim.Text("lbl_etrk2"));
                Assert.Equal("FFFF9876543210E00000", sim.Text("lbl_msrksn"));
                // The PAN and PIN are the same as in the bank test, so the PIN block is the same.
                Assert.Equal("2A3D408A1977DDE9", sim.Text("lbl_epb"));
            }
        }
    }
}
