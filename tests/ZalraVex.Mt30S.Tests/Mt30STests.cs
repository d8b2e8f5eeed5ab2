/*
 * Tests the terminal driver as the EI server loads and drives it, through the static helpers of
 * Stand. Load takes a setup naming a new TCP port and loads the driver. Run gives a fresh request,
 * waits for the driver's thread and collects the PosLinkPaymentResponse messages it sends. Report
 * puts a result into TSL and returns the reference that later voids, forces and tip adjusts need.
 * Each terminal numbers its records as "serial - n" from 1, and answers give amounts as strings of
 * cents. Ei is one static instance shared by every test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Messaging;
using Messaging.Messages;
using Xunit;
using ZalraVex.Interface;
using static ZalraVex.Mt30S.Tests.Stand;

namespace ZalraVex.Mt30S.Tests
{
    // The MT30-S driver as the EI server loads and drives it, against the POSLink stand-in.
    public class Mt30STests : IClassFixture<Stand>
    {
        /// <summary>
        /// Read from the shared Ei, so it is the serial of the terminal that was loaded most
        /// recently.
        /// </summary>
        static string Serial => Ei.SerialNumberDeviceInfo.SerialNumber;

        [Fact]
        public void Connection_check_initialises_the_terminal_and_the_device_list_reads_the_driver()
        {
            var device = Load();
            Assert.True(device.CheckConnection());
            Assert.StartsWith("53", Serial);
            Assert.Equal("MT30", PaxDeviceSubTypes.CurrentPaxDeviceSubtype);
            // The MID is "1000" followed by the serial without its first two characters.
            Assert.Equal("1000" + Serial.Substring(2), ((IPax)device).GetVariable("MID"));
            Assert.Equal("PAX MT30-S", device.DeviceName);

            // GetDeviceInfo reads the driver file in the Devices folder beside the test assembly,
            // as the device list does, without a transaction.
            var info = BritetecHAL.BritetecHal.GetDeviceInfo(Path.Combine(Path.GetDirectoryName(typeof(Stand).Assembly.Location), "Devices", "ZalraVex.Mt30S.dll"));
            Assert.Equal("PAX MT30-S", info.DeviceName);
            Assert.Contains("pinpad", info.DeviceCapabilities.ToLower());
            Assert.Equal("ZalraVex.Mt30S.Mt30S", info.DeviceType);
            Assert.NotNull(info.DeviceImage);

            // A UART setup gives a device whose connection check fails.
            Assert.False(Load("CommType=\"UART\"").CheckConnection());
        }

        [Fact]
        public void Credit_sale_is_approved_with_the_customers_signature()
        {
            var device = Load();
            // Single also checks that the sale sent exactly one response.
            var sale = Run(device, TransTypes.CreditSale, 12.50m).Single();
            Assert.Equal("OK-PAX", sale.ResultTxt);
            Assert.Equal("APPROVED-PAX", sale.Message);
            // 12.50 comes back as cents, "1250", and as the first record on a fresh terminal it is
            // "serial - 1".
            Assert.Equal("1250", sale.ApprovedAmount);
            Assert.Equal($"{Serial} - 1", sale.RefNum);
            Assert.Equal("1111", sale.BogusAccountNum);
            Assert.Equal("127.0.0.1", sale.IPAddress);
            Assert.StartsWith("MT30:", sale.Signature);
            // The signature is "MT30:" followed by Base64; the text after the prefix decodes to
            // content that contains '^'.
            Assert.Contains("^", Encoding.UTF8.GetString(Convert.FromBase64String(sale.Signature.Substring(5))));
        }

        [Fact]
        public void Auth_is_completed_by_a_force_on_its_reference()
        {
            var device = Load();
            var auth = Run(device, TransTypes.CreditAuth, 20m).Single();
            Assert.Equal("OK-PAX", auth.ResultTxt);
            var tslRef = Report(TransTypes.CreditAuth, auth);

            // The force carries both references: UniqueTransRef is the terminal's record of the
            // auth and OriginalUniqueTransRef is the TSL reference that Report returned.
            var force = Run(device, TransTypes.CreditForce, 20m, t => { t.UniqueTransRef = auth.RefNum; t.OriginalUniqueTransRef = tslRef; }).Single();
            Assert.Equal("OK-PAX", force.ResultTxt);
            Assert.Equal($"{Serial} - 2", force.RefNum);
            Assert.Equal(auth.AuthCode, force.AuthCode);
            // The open batch report gives the batch total in cents, here the 20.00 captured by the
            // force.
            Assert.Equal("2000", Call(device, "GetOpenBatchReport"));
        }

        [Fact]
        public void Return_refunds_and_the_open_batch_and_local_detail_reports_show_it()
        {
            var device = Load();
            Run(device, TransTypes.CreditSale, 10m);
            var refund = Run(device, TransTypes.CreditReturn, 4m).Single();
            Assert.Equal("OK-PAX", refund.ResultTxt);
            Assert.Equal("400", refund.ApprovedAmount);
            // A return is taken without a customer signature.
            Assert.True(string.IsNullOrEmpty(refund.Signature));

            // A 10.00 sale less a 4.00 return leaves 6.00 open, "600".
            Assert.Equal("600", Call(device, "GetOpenBatchReport"));
            // The local detail report gives back the return's record.
            Ei.Clear();
            Ei.TransFields.TransType = TransTypes.CreditReturn;
            Ei.TransFields.AmountTotal = 4m;
            var record = Sent<PosLinkPaymentResponse>(() => Call(device, "RecoverLastTransaction", 2, null, false)).Single();
            Assert.Equal($"{Serial} - 2", record.RefNum);
            Assert.Equal("400", record.ApprovedAmount);
        }

        [Fact]
        public void Void_cancels_a_sale_found_through_TSL()
        {
            var device = Load();
            var sale = Run(device, TransTypes.CreditSale, 12.50m).Single();
            var tslRef = Report(TransTypes.CreditSale, sale);

            var voided = Run(device, TransTypes.Void, 12.50m, t => { t.UniqueTransRef = sale.RefNum; t.OriginalUniqueTransRef = tslRef; }).Single();
            Assert.Equal("OK-PAX", voided.ResultTxt);
            Assert.Equal($"{Serial} - 2", voided.RefNum);
            // The void cancels the only sale, so the open batch goes back to zero.
            Assert.Equal("0", Call(device, "GetOpenBatchReport"));
        }

        [Fact]
        public void Second_void_by_global_id_on_another_terminals_reference_answers_wrong_terminal()
        {
            var device = Load();
            var sale = Run(device, TransTypes.CreditSale, 9.50m).Single();
            // The sale's GlobalUID, taken from its ext data, is stored with its TSL record.
            var tslRef = Report(TransTypes.CreditSale, sale, sale.ExtData.ParseExtData().GlobalUID);
            var voided = Run(device, TransTypes.Void, 9.50m, t => { t.UniqueTransRef = sale.RefNum; t.OriginalUniqueTransRef = tslRef; }).Single();
            Assert.Equal("OK-PAX", voided.ResultTxt);

            // The repeat names a record of terminal 99999999, and the answer names that terminal.
            var again = Run(device, TransTypes.Void, 9.50m, t => { t.UniqueTransRef = "99999999 - 1"; t.OriginalUniqueTransRef = tslRef; });
            Assert.Equal("Wrong Terminal: 99999999.", again.Single().ResultTxt);
        }

        [Fact]
        public void Ext_data_keeps_values_with_a_slash_and_drops_empty_tags()
        {
            // The empty CardType tag is removed, while the slashes in Token and ExpDate stay.
            Assert.Equal("<Token>ab/cd+9=</Token><ExpDate>12/29</ExpDate>",
                Call(Load(), "SanitizeExtData", "<Token>ab/cd+9=</Token><CardType></CardType><ExpDate>12/29</ExpDate>"));
        }

        [Fact]
        public void Tip_adjust_sets_the_new_total_on_the_sale()
        {
            var device = Load();
            var sale = Run(device, TransTypes.CreditSale, 20m).Single();
            var tslRef = Report(TransTypes.CreditSale, sale);

            var tipped = Run(device, TransTypes.CreditAddTip, 23m, t => { t.UniqueTransRef = sale.RefNum; t.OriginalUniqueTransRef = tslRef; }).Single();
            Assert.Equal("OK-PAX", tipped.ResultTxt);
            Assert.Equal("2300", tipped.ApprovedAmount);
            // The tip in ext data is 300, the 3.00 difference between 23.00 and 20.00 given in
            // cents.
            Assert.Equal(300m, tipped.ExtData.ParseExtData().TipAmount);
            Assert.Equal("2300", Call(device, "GetOpenBatchReport"));
        }

        [Fact]
        public void Save_card_gets_a_token_for_a_keyed_card()
        {
            // Only this test sets TokenMethod, so it builds its own setup on a new port.
            var device = Load($"CommType=\"TCP\" IP=\"127.0.0.1\" TCPPort=\"{NextPort()}\" TokenMethod=\"2\"");
            // Saving a card charges nothing: the amount is 0, and the account and its expiry are
            // keyed.
            var saved = Run(device, TransTypes.CreditSaveCard, 0m, t => { t.AccountData = "5454545454545454"; t.AccountExpirationDate = "1229"; }).Single();
            Assert.Equal("OK-PAX", saved.ResultTxt);
            Assert.True(saved.TokenSaved);
            Assert.EndsWith("5454", saved.ExtData.ParseExtData().Token);
            Assert.Equal("02", saved.CardType);
        }

        [Fact]
        public void Gift_card_is_read_from_the_terminal_for_the_gift_sale()
        {
            var device = Load();
            var swipes = Sent<SwipeReceived>(() => Run(device, TransTypes.GiftRedeem, 5m));
            // The gift card's track data is sent as a SwipeReceived message and also kept in
            // Ei.Swipe.
            Assert.Contains(";7000000000001234=", swipes.Single().Swipe);
            Assert.Equal(swipes.Single().Swipe, Ei.Swipe);
        }

        [Fact]
        public void Debit_sale_is_run_on_the_terminal()
        {
            var device = Load();
            // The transaction type is given as a plain string, with no TransTypes constant.
            var sale = Run(device, "DebitSale", 8m).Single();
            Assert.Equal("OK-PAX", sale.ResultTxt);
            Assert.Equal("800", sale.ApprovedAmount);
        }

        [Fact]
        public void Batch_close_reports_the_settled_totals()
        {
            var device = Load();
            Run(device, TransTypes.CreditSale, 10m);
            Run(device, TransTypes.CreditSale, 2.50m);
            // Clearing first means the batch fields read below can only come from this close.
            Ei.Clear();
            device.CloseBatch();
            // Two sales of 10.00 and 2.50 give a count of 2 and 12.50 settled.
            Assert.Equal(2, Ei.CloseBatchFields.CreditCount);
            Assert.Equal(12.50m, Ei.CloseBatchFields.CreditSettled);
            Assert.Equal("OK - BATCH 1 CLOSED-PAX", Ei.ResultsFields.ResultMessage);
            Assert.Equal("0", Call(device, "GetOpenBatchReport"));
        }

        [Fact]
        public void Signature_request_returns_the_customers_signature()
        {
            var device = Load();
            Ei.Clear();
            Ei.TransFields.TransType = TransTypes.RequestSignature;
            // RequestSignature reads the request type from the shared fields, so the type is set
            // first; the signature lands in ResultsFields and in a SignatureCaptured message.
            var captured = Sent<SignatureCaptured>(() => Assert.True(device.RequestSignature()));
            Assert.StartsWith("MT30:", Ei.ResultsFields.Signature);
            Assert.EndsWith("~", Encoding.UTF8.GetString(Convert.FromBase64String(Ei.ResultsFields.Signature.Substring(5))));
            Assert.Equal(Ei.ResultsFields.Signature, captured.Single().Signature);
        }

        /// <summary>A sale of the amount whose answer is lost on the way back from the terminal (its second record).</summary>
        static IDevice LoseSale(decimal amount)
        {
            var device = Load();
            // A 1.00 sale first makes the lost sale the terminal's second record.
            Run(device, TransTypes.CreditSale, 1m);
            // The lost sale runs through LinkDroppingMt30S on the same Ei, and the returned device
            // is the one that was loaded normally.
            var lost = Run(new LinkDroppingMt30S(Ei), TransTypes.CreditSale, amount).Single();
            Assert.Equal("Device communication error.", lost.ResultTxt);
            return device;
        }

        [Fact]
        public void Sale_lost_with_the_connection_is_recovered_when_the_POS_sends_it_again()
        {
            var device = LoseSale(15m);
            var asked = Sent<ShowQuestionDialogMessage>(() =>
            {
                var key = new object();
                // A handler answers yes to the question dialog; the key lets UnRegister remove
                // only this handler.
                MessageBus.Receive<ShowQuestionDialogMessage>(key, q => q.Result.Value = true);
                var again = Run(device, TransTypes.CreditSale, 15m).Single();
                MessageBus.UnRegister(key);
                // Sending the same amount again gives back the lost record 2 marked "DupRecY"
                // instead of a new sale.
                Assert.StartsWith("DupRecY - APPROVED", again.Message);
                Assert.Equal($"{Serial} - 2", again.RefNum);
                Assert.Equal("1500", again.ApprovedAmount);
            });
            Assert.Contains("Use the above approval number?", asked.Single().Question);
            // 1.00 plus 15.00 gives 1600, not 3100, so the sale was not charged twice.
            Assert.Equal("1600", Call(device, "GetOpenBatchReport")); // charged once
        }

        [Fact]
        public void Lost_sale_is_reported_to_TSL_as_approved_when_the_next_sale_is_for_another_amount()
        {
            var device = LoseSale(15m);
            // A sale of a different amount gets a new record, number 3, and record 2 is then
            // reported to TSL as an approved 15.00.
            var next = Run(device, TransTypes.CreditSale, 7m).Single();
            Assert.Equal($"{Serial} - 3", next.RefNum);

            var lost = IOC.Kernel.Container.GetInstance<HardwareLibrary.ITslClass>().GetTransaction($"{Serial} - 2");
            Assert.True(lost.ResultStatus);
            Assert.Equal(15m, lost.AmountProcessed);
        }

        [Fact]
        public void Failed_batch_close_leaves_the_batch_fields_alone()
        {
            var device = Load("CommType=\"UART\"");
            Ei.Clear();
            device.CloseBatch();
            // After Clear the failed close on a UART device leaves CreditCount at 0.
            Assert.Equal(0, Ei.CloseBatchFields.CreditCount);
        }
    }
}
