/*
 * Exercises the card driver through the shared Pos fixture, which holds the hub, the loaded driver
 * and its terminal and is created once for the whole class. Each test's constructor calls Load to
 * reset the driver to the default setup, and tests that need other settings call Load again with
 * named options. Most tests run a transaction with Run and check the response, whose amounts come
 * back as strings of cents. Follow-up operations first Report the original to get the reference
 * they pass on. Alerts collects the alert messages raised while an action runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BritetecHAL;
using Messaging;
using Messaging.Messages;
using Xunit;
using ZalraVex.Interface;

namespace ZalraVex.Clover.Tests
{
    // The Clover driver as the EI server runs it, against the terminal SDK stand-in. Amounts differ
    // between tests: the terminal keeps every payment, and one of the same amount on the same card
    // is a possible duplicate.
    public class CloverTests : IClassFixture<Pos>
    {
        readonly Pos _pos;

        public CloverTests(Pos pos)
        {
            _pos = pos;
            _pos.Load();
        }

        [Fact]
        public void Device_list_shows_the_driver_from_its_resource_and_loads_it_with_the_hub()
        {
            // Exactly one driver must be found in the Devices folder.
            var devices = BritetecHal.PresentDevices("Devices");

            var clover = Assert.Single(devices);
            Assert.Equal("ZalraVex.Clover.dll", clover.FileName);
            Assert.Equal("Clover", clover.DeviceName);
            Assert.Contains("pinpad", clover.DeviceCapabilities.ToLower());
            Assert.NotNull(clover.DeviceImage);
            var device = BritetecHal.LoadAssembly<IDevice>(_pos.Ei, clover.FileName, clover.DeviceType);
            Assert.Equal("Clover", device.DeviceName);
            // The driver must be both the card driver and an EMV device; it is disposed once
            // checked.
            Assert.True(device is IClover && device is IEmv);
            ((IDisposable)device).Dispose();
        }

        [Fact]
        public void Pairing_shows_the_code_once_and_the_token_connects_the_next_driver()
        {
            // A fresh name has no stored pairing token, so the first connection must pair.
            var posName = "POS " + Guid.NewGuid().ToString("N");
            _pos.Load(posName: posName);
            var alerts = _pos.Alerts(() => Assert.True(_pos.Device.CheckConnection()));
            Assert.Contains(alerts, a => a.Message2 == "Pairing Token" && a.Message.StartsWith("Enter this code on the Clover: "));
            Assert.False(string.IsNullOrEmpty(_pos.Clover.SerialNumber));
            Assert.Equal(_pos.Clover.SerialNumber, _pos.Ei.SerialNumberDeviceInfo.SerialNumber);

            // Reloading under the same name must connect with the token the first pairing stored,
            // so no pairing alert appears.
            _pos.Load(posName: posName);
            alerts = _pos.Alerts(() => Assert.True(_pos.Device.CheckConnection()));
            Assert.DoesNotContain(alerts, a => a.Message2 == "Pairing Token");
        }

        [Fact]
        public void Settings_after_a_missing_card_entry_are_still_read()
        {
            _pos.Load(more: "TokenMethod=\"2\"");
            Assert.True(((IEmv)_pos.Device).GetToken);
        }

        [Fact]
        public void Sale_with_a_tip_is_approved_in_full()
        {
            var r = _pos.Run("CreditSale", 25.00m, 3.00m);

            Assert.Equal("APPROVED", r.ResultTxt);
            // Amounts are in cents and include the tip: 25.00 with a 3.00 tip is approved as
            // "2500", with "300" as the tip and nothing left due.
            Assert.Equal("2500", r.ApprovedAmount);
            Assert.Equal("300", r.TipAmount);
            Assert.Equal(0m, r.AmountDue);
            Assert.Equal("VISA", r.CardType);
            Assert.Equal("1111", r.Last4DigitsAccountNumber);
            Assert.Equal(6, r.EntryMethod); // chip
            // RefNum is the first ten characters of the terminal's payment ID.
            Assert.Equal(r.CloverPaymentID.Substring(0, 10), r.RefNum);
            Assert.Equal("CreditSale", _pos.Ei.TransFields.TransType);
        }

        [Fact]
        public void Debit_sale_on_a_credit_card_is_reported_as_a_credit_sale()
        {
            var r = _pos.Run("DebitSale", 15.00m);

            Assert.Equal("APPROVED", r.ResultTxt);
            Assert.Equal("1500", r.ApprovedAmount);
            // After the debit request runs on a credit card, the hub's TransType reads CreditSale.
            Assert.Equal("CreditSale", _pos.Ei.TransFields.TransType);
        }

        [Fact]
        public void Pre_auth_is_approved_and_a_force_captures_it_with_the_tip()
        {
            var auth = _pos.Run("CreditAuth", 40.00m);
            Assert.Equal("APPROVED", auth.ResultTxt);
            Assert.Equal("4000", auth.ApprovedAmount);
            var reference = _pos.Report(auth);

            // The force captures the same payment: a 45.00 total with a 5.00 tip on a 40.00
            // authorization, approved as "4500" with "500" as the tip, and carrying the original
            // payment ID and auth code.
            var force = _pos.Run("CreditForce", 45.00m, 5.00m, reference);

            Assert.Equal("APPROVED", force.ResultTxt);
            Assert.Equal("4500", force.ApprovedAmount);
            Assert.Equal("500", force.TipAmount);
            Assert.Equal(auth.CloverPaymentID, force.CloverPaymentID);
            Assert.Equal(auth.AuthCode, force.AuthCode);
        }

        [Fact]
        public void Force_without_an_original_runs_offline_with_the_voice_auth_code_and_needs_one()
        {
            // A force with no original reference and no approval code fails with this message;
            // given "654321", it runs and returns that code as AuthCode.
            var refused = _pos.Run("CreditForce", 12.34m);
            Assert.Equal("FAILED", refused.ResultTxt);
            Assert.Equal("Voice Authorization is required for CreditForce.", refused.Message);

            var force = _pos.Run("CreditForce", 12.34m, approval: "654321");

            Assert.Equal("APPROVED", force.ResultTxt);
            Assert.Equal("1234", force.ApprovedAmount);
            Assert.Equal("654321", force.AuthCode);
        }

        [Fact]
        public void Return_refunds_the_original_payment_or_is_a_manual_refund_without_one()
        {
            var sale = _pos.Run("CreditSale", 21.00m);
            var reference = _pos.Report(sale);

            var refund = _pos.Run("CreditReturn", 21.00m, reference: reference);
            Assert.Equal("APPROVED", refund.ResultTxt);
            Assert.Equal("2100", refund.ApprovedAmount);

            // With no reference, 7.50 is refunded as "750" to the card presented, whose last four
            // digits are checked.
            var manual = _pos.Run("CreditReturn", 7.50m);
            Assert.Equal("APPROVED", manual.ResultTxt);
            Assert.Equal("750", manual.ApprovedAmount);
            Assert.Equal("1111", manual.Last4DigitsAccountNumber);
        }

        [Fact]
        public void Void_cancels_the_sale_once()
        {
            var sale = _pos.Run("CreditSale", 33.00m);
            var reference = _pos.Report(sale);

            var voided = _pos.Run("Void", 0m, reference: reference);
            Assert.Equal("APPROVED", voided.ResultTxt);
            Assert.Equal(sale.CloverPaymentID, voided.CloverPaymentID);

            // A second void of the same reference is reported as already voided instead of
            // approved.
            var again = _pos.Run("Void", 0m, reference: reference);
            Assert.Equal("ALREADY VOIDED", again.ResultTxt);
        }

        [Fact]
        public void Tip_is_added_after_a_sale_in_adjust_after_sale_mode()
        {
            _pos.Load(tipMode: "3");
            var sale = _pos.Run("CreditSale", 30.00m);
            Assert.Equal("APPROVED", sale.ResultTxt);
            var reference = _pos.Report(sale);

            // A total of 34.50 on a 30.00 sale gives a "450" tip and a "3450" approved amount.
            var tip = _pos.Run("CreditAddTip", 34.50m, reference: reference);

            Assert.Equal("APPROVED", tip.ResultTxt);
            Assert.Equal("450", tip.TipAmount);
            Assert.Equal("3450", tip.ApprovedAmount);

            // Saved back, the mode keeps the form it is read in.
            _pos.Device.GetType().GetMethod("Save").Invoke(_pos.Device, null);
            // Save is found and called by reflection on the driver's concrete type just before
            // this read.
            Assert.Equal("3", _pos.Ei.DocParams.DocumentElement.GetElement("Clover").GetAttribute("TipMode"));
        }

        [Fact]
        public void Saved_card_gives_a_token_that_pays_a_later_sale()
        {
            var saved = _pos.Run("CreditSaveCard", 0m);
            Assert.Equal("APPROVED", saved.ResultTxt);
            Assert.True(saved.TokenSaved);
            // A saved card reports its type as "VS", not the "VISA" that a sale reports.
            Assert.Equal("VS", saved.CardType);
            Assert.Equal("411111", saved.First6DigitsAccountNumber);
            var reference = _pos.Report(saved);

            // The EI server puts the stored token in UniqueTransRef and keeps the POS's reference.
            var r = _pos.Run("CreditSale", 19.00m, reference: reference, token: saved.Token);

            // Entry method 3 marks a payment from the saved card, and the token returned matches
            // the saved one.
            Assert.Equal("APPROVED", r.ResultTxt);
            Assert.Equal(3, r.EntryMethod); // the saved card
            Assert.Equal(saved.Token, r.Token);
            Assert.Equal("TEST/CARDHOLDER", r.BillingName);
        }

        [Fact]
        public void On_device_signature_accepted_is_kept_and_rejected_fails_the_sale()
        {
            // "OnScreen" is what the settings panel stores.
            _pos.Load(signatureLocation: "OnScreen");
            // The handler reads answer on every signature, so flipping it between sales makes the
            // first accepted and the second rejected.
            var answer = true;
            var recipient = new object();
            MessageBus.Receive<SignatureCaptured>(recipient, m =>
            {
                if (answer) _pos.Clover.AcceptSignature(m.VerifySignatureRequest);
                else _pos.Clover.RejectSignature(m.VerifySignatureRequest);
            });
            try
            {
                var signed = _pos.Run("CreditSale", 18.00m);
                Assert.Equal("APPROVED", signed.ResultTxt);
                Assert.StartsWith("CLOVER:", signed.Signature);

                answer = false;
                var rejected = _pos.Run("CreditSale", 18.50m);
                Assert.Equal("Signature rejected", rejected.ResultTxt);
            }
            finally
            {
                MessageBus.UnRegister(recipient);
            }
        }

        [Fact]
        public void Duplicate_payment_is_confirmed_by_the_cashier_or_rejected_at_once()
        {
            var first = _pos.Run("CreditSale", 22.00m, 2.00m);
            Assert.Equal("APPROVED", first.ResultTxt);

            // Question.Answer is static and is set before each repeat. Asked is cleared after the
            // first sale, so it counts only the prompts from the repeats.
            Question.Answer = true;
            lock (Question.Asked) Question.Asked.Clear();
            var confirmed = _pos.Run("CreditSale", 22.00m, 2.00m);
            Assert.Equal("APPROVED", confirmed.ResultTxt);
            Assert.Contains("Possible Duplicate", Assert.Single(Question.Asked));

            Question.Answer = false;
            var watch = Stopwatch.StartNew();
            var rejected = _pos.Run("CreditSale", 22.00m, 2.00m);
            Assert.Equal("FAILED", rejected.ResultTxt);
            Assert.StartsWith("Payment rejected", rejected.Message);
            // A declined prompt must fail the payment within 10 seconds instead of waiting for the
            // time-out.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "the rejection waited for the time-out");
            // One prompt for each repeated payment makes two in all.
            Assert.Equal(2, Question.Asked.Count);
        }

        [Fact]
        public void Signature_request_takes_the_signature_and_leaves_no_cancel_behind()
        {
            _pos.Ei.Clear();
            _pos.Ei.TransFields.TransType = "RequestSignature";
            Assert.True(_pos.Device.RequestSignature());
            // Both calls must succeed. This signature carries a different prefix from the one a
            // sale's signature carries.
            Assert.True(_pos.Device.RequestSignature());
            Assert.StartsWith("CLOVERPNG:", _pos.Ei.ResultsFields.Signature);

            // A later software cancel (of a sale, say) asks the host to cancel no more.
            var cancels = 0;
            var recipient = new object();
            // Counts the CancelTransaction messages raised by the SoftwareCancel; the handler is
            // unregistered before the count is checked.
            MessageBus.Receive<CancelTransaction>(recipient, _ => cancels++);
            MessageBus.Send(new SoftwareCancel());
            MessageBus.UnRegister(recipient);
            Assert.Equal(0, cancels);
        }

        [Fact]
        public void Admin_actions_show_the_device_status_reset_and_card_read()
        {
            var alerts = _pos.Alerts(() =>
            {
                Assert.True(_pos.Clover.CheckDeviceStatus());
                Assert.True(_pos.Clover.ResetDevice(true));
                Assert.True(_pos.Clover.ReadCard());
            });

            // Each admin action reports through an alert; the card read shows track data with the
            // account masked except its first six and last four digits.
            Assert.Contains(alerts, a => a.Message == "Device Status: IDLE");
            Assert.Contains(alerts, a => a.Message == "Reset Device: IDLE");
            Assert.Contains(alerts, a => a.Message2 == "Card Data Info" && a.Message.StartsWith("Track 1: %B411111******1111^"));
        }
    }
}
