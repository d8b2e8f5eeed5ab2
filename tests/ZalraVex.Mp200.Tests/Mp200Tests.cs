/*
 * Drives a payment terminal driver through one shared fixture. Each test runs a transaction with
 * _f.Run, giving the type, the amount and, where needed, a keyed card, an original or a tip, and
 * then checks the result that comes back. A return, void, force or tip adjust needs an original
 * first, which _f.Record builds from an earlier result in the same test. Every test uses the same
 * fixture, so the device, its setup and its open batch carry over from one test to the next.
 */
using BritetecHAL;
using Xunit;
using ZalraVex.Interface;
using static ZalraVex.Mp200.Tests.Mp200Fixture;

namespace ZalraVex.Mp200.Tests
{
    /// <summary>
    /// xUnit builds one Mp200Fixture for the whole class, so nothing is reset between tests.
    /// </summary>
    public class Mp200Tests : IClassFixture<Mp200Fixture>
    {
        /// <summary>
        /// Passing this number to Run makes the sale keyed rather than read on the terminal, as the
        /// "Manual" entry mode below shows.
        /// </summary>
        const string Card = "4111111111111111";
        readonly Mp200Fixture _f;

        public Mp200Tests(Mp200Fixture fixture) => _f = fixture;

        [Fact]
        public void Terminal_sale_is_taken_on_the_terminal()
        {
            // The EI server's device list reads the driver's resource first.
            Assert.Equal("MP200", _f.Info.DeviceName);
            // Lower-casing first makes the capability check match any casing.
            Assert.Contains("pinpad", _f.Info.DeviceCapabilities.ToLower());
            Assert.NotNull(_f.Info.DeviceImage);

            // No TransactionTimeout is set: the terminal is waited for, not timed out at once.
            var sale = _f.Run("CreditSale", 12.50m);
            Assert.True(sale.ResultStatus, sale.ResultText);
            Assert.Equal(12.50m, Dollars(sale.AuthAmount));
            Assert.Equal("Chip", sale.CardEntryMode);
            // The card read on the terminal ends in 1111, and the return test below expects the
            // same digits on its refund.
            Assert.EndsWith("1111", sale.MaskedAccountNum);
            Assert.False(string.IsNullOrEmpty(sale.RefNum));
        }

        [Fact]
        public void Terminal_auth_is_taken_on_the_terminal()
        {
            var auth = _f.Run("CreditAuth", 20m);
            Assert.True(auth.ResultStatus, auth.ResultText);
            Assert.Equal(20m, Dollars(auth.AuthAmount));
        }

        [Fact]
        public void Keyed_sale_goes_to_the_gateway_and_ends_the_wait()
        {
            var sale = _f.Run("CreditSale", 9.99m, Card);
            Assert.True(sale.ResultStatus, sale.ResultText);
            Assert.Equal(9.99m, Dollars(sale.AuthAmount));
            Assert.Equal("Manual", sale.CardEntryMode);
            Assert.Equal("XXXXXXXXXXXX1111", sale.MaskedAccountNum);
            Assert.Equal("M", sale.CvResponseCode);
            // Once the gateway has answered a keyed sale, the device must no longer report that it
            // is waiting for a terminal result.
            Assert.False(((IEmv)_f.Device).WaitingForResult());
        }

        [Fact]
        public void Return_of_a_terminal_sale_refunds_the_original()
        {
            // Record turns the sale's result into the original that the return refers to, so the
            // refund needs no card.
            var original = _f.Record(_f.Run("CreditSale", 30m));
            var refund = _f.Run("CreditReturn", 10m, original: original);
            Assert.True(refund.ResultStatus, refund.ResultText);
            Assert.Equal(10m, Dollars(refund.AuthAmount));
            Assert.EndsWith("1111", refund.MaskedAccountNum);
        }

        [Fact]
        public void Void_cancels_the_original()
        {
            var sale = _f.Run("CreditSale", 5m);
            var original = _f.Record(sale);
            var voided = _f.Run("Void", 5m, original: original);
            Assert.True(voided.ResultStatus, voided.ResultText);
            // The void answers with the sale's own auth code, which ties it to that sale.
            Assert.Equal(sale.AuthCode, voided.AuthCode);
            Assert.Equal(5m, Dollars(voided.AuthAmount));
            // Voided once: the gateway refuses a second void.
            Assert.False(_f.Run("Void", 5m, original: original).ResultStatus);
        }

        [Fact]
        public void Force_captures_the_original_auth()
        {
            var original = _f.Record(_f.Run("CreditAuth", 40m));
            var force = _f.Run("CreditForce", 40m, original: original);
            Assert.True(force.ResultStatus, force.ResultText);
            // The force charges the stored original rather than a card, so its entry mode is
            // "Token".
            Assert.Equal("Token", force.CardEntryMode);
            Assert.Equal(40m, Dollars(force.AuthAmount));
        }

        [Fact]
        public void Tip_adjust_sets_the_new_total_and_tip()
        {
            var original = _f.Record(_f.Run("CreditSale", 20m));
            // The amount is the new total: 20.00 sale plus 3.50 tip gives 23.50.
            var adjust = _f.Run("CreditAddTip", 23.50m, original: original, tip: 3.50m);
            Assert.True(adjust.ResultStatus, adjust.ResultText);
            Assert.Equal(23.50m, Dollars(adjust.AuthAmount));
            Assert.Equal(3.50m, decimal.Parse(adjust.TipAmount));
        }

        [Fact]
        public void Batch_close_reports_what_settled()
        {
            // Closing first clears whatever earlier tests left open, so the counts below come only
            // from the next two transactions.
            _f.Device.CloseBatch();
            _f.Run("CreditSale", 7m, Card);
            _f.Run("CreditAuth", 3m, Card);
            _f.Device.CloseBatch();
            // The 7.00 sale settles and the 3.00 auth does not: one credit, 7.00 settled.
            Assert.Equal(1, _f.Ei.CloseBatchFields.CreditCount);
            Assert.Equal(7m, _f.Ei.CloseBatchFields.CreditSettled);
        }

        [Fact]
        public void Return_with_neither_card_nor_original_is_refused()
        {
            var refused = _f.Run("CreditReturn", 5m);
            Assert.False(refused.ResultStatus);
            Assert.Equal("Credit Return requires a unique transaction reference.", refused.ResultText);
        }

        [Fact]
        public void A_terminal_that_cannot_be_loaded_answers_communication_error()
        {
            // An empty DeviceKey is one way a driver can fail to load, and the next transaction
            // then reports a communication error.
            Assert.True(_f.Ei.LoadSetup(Setup("DeviceKey=\"\"")));
            var device = BritetecHal.LoadAssembly<IDevice>(_f.Ei, _f.Info.FileName, _f.Info.DeviceType);
            var failed = _f.Run(device, "CreditSale", 1m);
            Assert.False(failed.ResultStatus);
            Assert.Equal("Communication error.", failed.ResultText);

            // Without a source key the middleware client cannot be made.
            Assert.True(_f.Ei.LoadSetup(Mp200Fixture.Setup("DeviceKey=\"dk-0001\"", userName: "")));
            // A new device is loaded after each LoadSetup, so it is built from the setup that was
            // just taken.
            device = BritetecHal.LoadAssembly<IDevice>(_f.Ei, _f.Info.FileName, _f.Info.DeviceType);
            Assert.Equal("Communication error.", _f.Run(device, "CreditSale", 1m).ResultText);
        }
    }
}
