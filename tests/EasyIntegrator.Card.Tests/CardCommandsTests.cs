/*
 * Tests run each card command through the shared CardFixture hub. Setup builds the POS XML, and
 * Request loads it, fills TransFields, begins a TSL record, runs the given command, sends the
 * record, waits until it is stored and then clears the hub. The cashier's card screen is played by
 * CashierScreen from its static CardNumber, and Yes/No questions by CashierQuestion.Answer. The
 * hub and those statics outlive each test, so the constructor puts back the state that tests
 * change.
 */
using System.Linq;
using HardwareLibrary;
using Xunit;
using ZalraVex.Interface;
using static EasyIntegrator.Card.Tests.CardFixture;

namespace EasyIntegrator.Card.Tests
{
    // The card commands as the EI server runs them for the POS: setup XML and TransFields in, the
    // hub's command (its screen played by the cashier), the result the reply is made from and the
    // TSL record out.
    public class CardCommandsTests : IClassFixture<CardFixture>
    {
        const string Visa = "4111111111111111";
        readonly CardFixture _f;

        public CardCommandsTests(CardFixture fixture)
        {
            _f = fixture;
            // xUnit builds the class again for every test, so this runs before each one and drops
            // a device that an earlier test left on the shared hub.
            _f.Ei.TheDevice = null;
            // The device test sets CardNumber to null, so the keyed Visa is restored here for
            // every other test.
            CashierScreen.CardNumber = Visa;
        }

        /// <summary>
        /// Checks that the TSL record stored under the external id carries the processor's
        /// UniqueTransID, and returns that external id as the reference the POS holds. Request
        /// later turns it back into the processor's reference through GetTransactionToken.
        /// </summary>
        static string StoredReference((IResultsFields Results, ITslClass Tsl) request)
        {
            Assert.Equal(request.Results.UniqueTransID, request.Tsl.GetTransaction(request.Tsl.ExternalTransactionId).UniqueTransId);
            return request.Tsl.ExternalTransactionId;
        }

        [Fact]
        public void Keyed_credit_sale_and_its_void_run_on_the_USAePay_gateway()
        {
            var ei = _f.Ei;
            var sale = _f.Request(Setup("CreditSale", "TransType=\"CreditSale\" AmountTotal=\"12.34\" TransactionReference=\"INV-1\""), ei.CreditSale);
            var r = sale.Results;
            Assert.True(r.ResultStatus, r.ResultMessage);
            Assert.Equal("CreditSale", r.TransactionType);
            Assert.Equal(12.34m, r.AmountProcessed);
            Assert.Equal("Keyed", r.AccountEntryMethod);
            // Only the last four digits of the Visa constant stay readable.
            Assert.Equal("XXXXXXXXXXXX1111", r.MaskedAccount);
            Assert.Equal("YYY", r.AVSResponseCode);
            Assert.NotEmpty(r.ApprovalNumberResult);
            var posReference = StoredReference(sale);

            // The POS voids by the reference it was given; a second void finds it voided already.
            var voidRequest = Setup("Void", "TransType=\"Void\" UniqueTransRef=\"" + posReference + "\"");
            var voided = _f.Request(voidRequest, () => ei.GenericVoid()).Results;
            Assert.True(voided.ResultStatus, voided.ResultMessage);
            Assert.Equal("Void", voided.TransactionType);
            // The same XML is sent again, so it resolves to the same stored transaction.
            var again = _f.Request(voidRequest, () => ei.GenericVoid()).Results;
            Assert.False(again.ResultStatus);
            Assert.Contains("already voided", again.ResultMessage);
        }

        [Fact]
        public void Keyed_sale_and_void_go_to_Emergepay_when_the_setup_says_so()
        {
            var ei = _f.Ei;
            // The attribute is added to the Params element through Setup's moreParams argument.
            const string emergepay = "UseEmergepayForManualTransactions=\"True\"";
            var sale = _f.Request(Setup("CreditSale", "TransType=\"CreditSale\" AmountTotal=\"20.00\"", "", emergepay), ei.CreditSale);
            Assert.True(sale.Results.ResultStatus, sale.Results.ResultMessage);
            Assert.StartsWith("EP_", sale.Results.UniqueTransID);
            Assert.Equal(20.00m, sale.Results.AmountProcessed);
            var posReference = StoredReference(sale);

            // OriginalUniqueTransRef is sent along with UniqueTransRef, and both carry the POS
            // reference.
            var voided = _f.Request(Setup("Void", "TransType=\"Void\" UniqueTransRef=\"" + posReference + "\" OriginalUniqueTransRef=\"" + posReference + "\"", "", emergepay),
                () => ei.GenericVoid()).Results;
            Assert.True(voided.ResultStatus, voided.ResultMessage);
            var sent = _f.Emergepay.Transactions.Last();
            Assert.Equal("void", sent.Operation);
            Assert.Equal(sale.Results.UniqueTransID.Substring(3), sent.OriginalUniqueTransId);
        }

        [Fact]
        public void Device_sale_on_the_MP200_terminal_then_its_batch_closed()
        {
            var ei = _f.Ei;
            CashierScreen.CardNumber = null; // the customer pays on the terminal
            // The setup selects the MP200 before the driver is assigned, and Request loads the
            // same pad settings again for the sale.
            Assert.True(ei.LoadSetup(Setup("CreditSale", "", "MP200")));
            ei.TheDevice = _f.LoadMp200();
            var sale = _f.Request(Setup("CreditSale", "TransType=\"CreditSale\" AmountTotal=\"7.50\"", "MP200"), ei.CreditSale).Results;
            Assert.True(sale.ResultStatus, sale.ResultMessage);
            Assert.Equal("Device", sale.Route);
            Assert.Equal(7.50m, sale.AmountProcessed);
            Assert.NotEmpty(sale.UniqueTransID);

            // CloseBatch answers with its own layout and no TSL report.
            Assert.True(ei.LoadSetup(Setup("CloseBatch", "", "MP200")));
            // Request waits for a TSL record, so it is not used here and CloseBatch is run on the
            // hub directly.
            ei.CloseBatch();
            Assert.True(ei.ResultsFields.ResultStatus, ei.ResultsFields.ResultMessage);
            Assert.Equal("Batch Closed", ei.ResultsFields.ResultMessage);
            // The checks use "at least" rather than equality, so sales already in the batch don't
            // fail the test.
            Assert.True(ei.CloseBatchFields.CreditCount >= 1);
            Assert.True(ei.CloseBatchFields.CreditSettled >= 7.50m);
            // Without Request's finally block, the hub has to be cleared here.
            ei.Clear();
        }

        [Fact]
        public void A_close_batch_runs_on_the_pad_of_its_own_setup_not_on_one_loaded_before()
        {
            var ei = _f.Ei;
            // A pad is loaded under an MP200 setup first, so the next setup, which selects no pad,
            // has a device it must not reuse.
            Assert.True(ei.LoadSetup(Setup("PinpadLoaded", "", "MP200")));
            ei.PinpadLoaded();
            Assert.NotNull(ei.TheDevice);
            ei.Clear();

            Assert.True(ei.LoadSetup(Setup("CloseBatch", "")));
            ei.CloseBatch();
            Assert.False(ei.ResultsFields.ResultStatus);
            Assert.Equal("No card device to close the batch on.", ei.ResultsFields.ResultMessage);
            Assert.Null(ei.TheDevice);
            ei.Clear();
        }

        [Fact]
        public void What_a_screen_writes_into_the_result_it_kept_before_a_hub_step_reaches_the_reply()
        {
            var ei = _f.Ei;
            // As the payments screen adds a card: the card pre-authorised, the result kept, the
            // authorisation voided, the outcome written into the result kept.
            var card = "AccountData=\"" + Visa + "\" AccountExpirationDate=\"" + CashierScreen.Expiration + "\" CVVNumber=\"123\"";
            // The command calls ProcessIt directly, so no CashierScreen step runs.
            var reply = _f.Request(Setup("AddCreditPayment", "TransType=\"CreditAuth\" AmountTotal=\"1.00\" " + card), () =>
            {
                Assert.True(ei.ProcessIt(ei.TransFields.AccountData, "", false), ei.ResultsFields.ResultMessage);
                var results = ei.ResultsFields;
                // The void finds the authorisation through UniqueTransRef, so the id from the kept
                // result is copied there first.
                ei.TransFields.UniqueTransRef = results.UniqueTransID;
                Assert.True(ei.GenericVoid(), ei.ResultsFields.ResultMessage);
                // The message is written into the result taken before GenericVoid, and the reply
                // must still carry it.
                results.ResultMessage = "Payment 7 Added";
            }).Results;
            Assert.Equal("Payment 7 Added", reply.ResultMessage);
        }

        [Fact]
        public void The_same_card_and_amount_again_is_not_sent_when_the_cashier_says_no()
        {
            var ei = _f.Ei;
            // A No answer makes the hub refuse the repeat. Later tests see false, which is also
            // the field's default.
            CashierQuestion.Answer = false;
            var request = Setup("CreditSale", "TransType=\"CreditSale\" AmountTotal=\"3.21\"");
            Assert.True(_f.Request(request, ei.CreditSale).Results.ResultStatus);
            // The same XML and the same keyed Visa make this sale a duplicate of the one before.
            var again = _f.Request(request, ei.CreditSale).Results;
            Assert.False(again.ResultStatus);
            Assert.Equal("Duplicate transaction not processed.", again.ResultMessage);
            // The question shown to the cashier names the card by its last four digits.
            Assert.Contains("1111", CashierQuestion.Asked);
        }

        [Fact]
        public void The_legacy_controller_runs_a_keyed_sale_through_the_hub()
        {
            var ei = _f.Ei;
            IResultsFields r = null;
            // The controller takes this flag by ref and must clear it once it is done.
            var processing = true;
            // The setup has no AmountTotal, so the 5.55 comes only from the controller's argument.
            _f.Request(Setup("CreditSale", "TransType=\"CreditSale\""), () =>
            {
                new eiserver.BritetecController(ei).ProcessIt(5.55m, 0m, Visa, "", false, CashierScreen.Expiration, "1 Main St", "30301", "123", "", "", "0", ref processing);
                r = ei.ResultsFields;
            });
            Assert.False(processing);
            Assert.True(r.ResultStatus, r.ResultMessage);
            Assert.Equal(5.55m, r.AmountProcessed);
            Assert.NotEmpty(r.UniqueTransID);
        }
    }
}
