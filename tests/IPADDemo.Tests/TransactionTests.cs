/*
 * Runs whole transactions of the form against scripted pad files and checks both the call sequence
 * on the pad's screen and the labels. A Sim's action lines are consumed in order across runs, so a
 * test with two transactions lists the second run's lines after the first's. While a request
 * waits, a line of another kind, other than cancel, is passed over for good.
 */
using System.IO;
using Xunit;

namespace IPADDemo.Tests
{
    public class TransactionTests
    {
        [Fact]
        public void BankShowsTheMaskedCardItsEncryptionAndThePinBlock()
        {
            using (Sim sim = new Sim("IPAD 100SC", "00", Sim.Visa, "pin 1234"))
            {
                sim.Click("b_start");
                sim.Until(() => sim.Screen.Contains("IPAD Display MSG_THANKYOU") && sim.Find("b_start").Enabled);
                Assert.Contains(Sim.Lines("RequestCard MSG_SWIPE_CARD", "RequestPIN PIN_ENTRY", "Display MSG_THANKYOU"), sim.Screen);
                Assert.Equal("Financial", sim.Text("lbl_cardtype"));
                // Only the PAN is masked in the shown tracks; the name and expiry stay.
                Assert.Equal("%B4111110000001111^DOE/JOHN^2512101000000000000?", sim.Text("lbl_trk1"));
                Assert.Equal(";4111110000001111=25121010000000000?", sim.Text("lbl_trk2"));
                // The encrypted track is the unmasked one. Its expected text starts like the
                // manual-entry test's because both tracks share their first 16 bytes, and CBC
                // under one key with a zero IV gives the same first two blocks.
                Assert.Equal("av21dJAcaa6bA++ezlw9Csur670xsmclEw19vyHJQ7aYKUI3FbueJg==", sim.Text("lbl_etrk2"));
                // An empty track 3 is not encrypted and stays empty.
                Assert.Equal("", sim.Text("lbl_etrk3"));
                Assert.Equal("biCZWarog/8=", sim.Text("lbl_mp1"));
                Assert.Equal("FFFF9876543210E00000", sim.Text("lbl_msrksn"));
                // The clear block 041234FFFFFFFFFF XOR the PAN field 0000111111111111 gives
                // 041225EEEEEEEEEE before encryption.
                Assert.Equal("2A3D408A1977DDE9", sim.Text("lbl_epb"));
                // The swipe took KSN ...E00000 and moved the counter on, so the PIN block gets
                // ...E00001.
                Assert.Equal("FFFF9876543210E00001", sim.Text("lbl_ksn"));
            }
        }

        [Fact]
        public void RetailDebitIsApproved()
        {
            using (Sim sim = new Sim("IPAD 100SC", "00", Sim.Visa, "press F2", "pin 1234"))
            {
                sim.Check("rb_retail");
                sim.Click("b_start");
                sim.Until(() => sim.Screen.Contains("IPAD Display MSG_APPROVED"));
                // The test expects F2 at the credit/debit prompt to go on to a PIN request with
                // the amount.
                Assert.Contains(Sim.Lines("SendAmount AMT_VISA 1,234.89", "RequestCard MSG_SWIPECARD_INSERTCHIP", "GetResponse MSG_CREDITDEBIT",
                    "RequestPIN PIN_ENTRY_AMOUNT", "Display MSG_PROCESSING", "Display MSG_APPROVED"), sim.Screen);
            }
        }

        [Fact]
        public void RetailCreditConfirmsTheAmountAndDeclinedIsShown()
        {
            // The first run uses Visa, F1 and F2 with no PIN; the second uses the remaining Visa,
            // F2 and PIN.
            using (Sim sim = new Sim("IPAD 100SC", "00", Sim.Visa, "press F1", "press F2", Sim.Visa, "press F2", "pin 1234"))
            {
                sim.Check("rb_retail");
                sim.Click("b_start");
                sim.Until(() => sim.Screen.Contains("IPAD Display MSG_THANKYOU") && sim.Find("b_start").Enabled);
                Assert.Contains(Sim.Lines("GetResponse MSG_CREDITDEBIT", "GetResponse MSG_AMOUNTOK", "Display MSG_PROCESSING", "Display MSG_THANKYOU"), sim.Screen);

                sim.Check("rb_declined");
                sim.Click("b_start");
                sim.Until(() => sim.Screen.Contains("IPAD Display MSG_DECLINED"));
                Assert.Contains(Sim.Lines("RequestPIN PIN_ENTRY_AMOUNT", "Display MSG_PROCESSING", "Display MSG_DECLINED"), sim.Screen);
            }
        }

        [Fact]
        public void CancelFromTheFormOrTheCustomerEndsTheRequest()
        {
            using (Sim sim = new Sim("IPAD 100SC", "00"))
            {
                sim.Click("b_start");
                sim.Until(() => sim.Text("lbl_devstate") == "WaitForCard");
                // Stopping while a card is awaited is expected to end on the cancel message.
                sim.Click("b_stop");
                sim.Until(() => sim.Screen.Contains("IPAD Display MSG_CANCEL") && sim.Find("b_start").Enabled);

                // the customer cancels at the PIN prompt: the card read before it is cleared
                File.AppendAllLines(sim.Pad, new[] { Sim.Visa, "cancel" });
                // Used lines are counted across reads, so the appended swipe is the first unread
                // line and answers the card request; cancel then ends the PIN request with
                // STATUS_CANCELLED.
                sim.Click("b_start");
                sim.Until(() => sim.Screen.EndsWith(Sim.Lines("RequestPIN PIN_ENTRY", "Display MSG_CANCEL")));
                Assert.Equal("", sim.Text("lbl_trk1"));
                Assert.Equal("", sim.Text("lbl_msrksn"));
            }
        }

        [Fact]
        public void ClearEmptiesTheCardData()
        {
            using (Sim sim = new Sim("IPAD 100SC", "00", Sim.Visa))
            {
                sim.Click("b_start");
                // With no pin line, the PIN request stays open, so Clear is pressed mid-session.
                sim.Until(() => sim.Text("lbl_trk1") != "");
                sim.Click("b_clear");
                Assert.All(new[] { "lbl_cardtype", "lbl_trk1", "lbl_trk2", "lbl_etrk1", "lbl_etrk2", "lbl_mp1", "lbl_msrksn" },
                    name => Assert.Equal("", sim.Text(name)));
            }
        }

        [Fact]
        public void PinRetriesFollowTheVariant()
        {
            using (Sim sim = new Sim("IPAD 100SC", "00", Sim.Visa, "pin 1111", "pin 1234", Sim.Visa, "pin 1", "pin 2", "pin 3", "pin 4"))
            {
                sim.Check("rb_retry");
                sim.Click("b_start");
                sim.Until(() => sim.Screen.Contains("IPAD Display MSG_THANKYOU") && sim.Find("b_start").Enabled);
                Assert.Contains(Sim.Lines("RequestPIN PIN_ENTRY", "RequestPIN PIN_ENTRY_RETRY", "Display MSG_THANKYOU"), sim.Screen);

                sim.Check("rb_invalid");
                sim.Click("b_start");
                sim.Until(() => sim.Screen.Contains("IPAD Display MSG_INVALID_PIN"));
                Assert.Contains(Sim.Lines("RequestPIN PIN_ENTRY", "RequestPIN PIN_ENTRY_RETRY", "RequestPIN PIN_ENTRY_RETRY",
                    "RequestPIN PIN_ENTRY_RETRY", "Display MSG_INVALID_PIN"), sim.Screen);
            }
        }

        [Fact]
        public void BadSwipeIsAskedAgainAndAnAamvaCardIsNotMasked()
        {
            // The first swipe's track 1 lacks its end sentinel ?, so the read is bad. The second
            // is AAMVA because track 1 does not start with %B and track 2's number starts with
            // 636, so no masking applies.
            using (Sim sim = new Sim("IPAD 100SC", "00", "card %B4111111111111111^DOE/JOHN^2512", "card %CAANYTOWN^DOE$JOHN^1 MAIN ST^?|;6360141234567890=251219800101?|"))
            {
                sim.Click("b_start");
                sim.Until(() => sim.Text("lbl_cardtype") == "AAMVA");
                Assert.Contains(Sim.Lines("RequestCard MSG_SWIPE_CARD", "RequestCard MSG_BAD_SWIPE", "RequestPIN PIN_ENTRY"), sim.Screen);
                Assert.Equal(";6360141234567890=251219800101?", sim.Text("lbl_trk2"));
            }
        }

        [Fact]
        public void APadWithoutPinKeyEndsTheSessionAfterTheSwipe()
        {
            // Status 01 sets a bit of 0x03, so RequestPIN ends at once with STATUS_NOPINKEY and
            // the pin line is never read.
            using (Sim sim = new Sim("IPAD 100SC", "01", Sim.Visa, "pin 1234"))
            {
                sim.Click("b_start");
                sim.Until(() => sim.Screen.Contains("IPAD Display MSG_NOPINKEY") && sim.Find("b_start").Enabled);
                Assert.EndsWith(Sim.Lines("RequestPIN PIN_ENTRY", "Display MSG_NOPINKEY", "EndSession"), sim.Screen);
            }
        }
    }
}
