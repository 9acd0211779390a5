using System;
using System.Linq;
using Autofac;
using Clients.NGenius;
using Clients.NGenius.Enums;
using Clients.NGenius.Models;
using Newtonsoft.Json;
using NGeniusTerminal;
using Plugin.App;
using Plugin.App.Interfaces;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Services;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.InMemory;
using Xunit;

namespace Plugin.Tests
{
    // Each test joins a front, a terminal stand-in and the plug-in as the example host does.
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// Serves both as the payment system key the plug-in registers and as the external data key
        /// of the stored transaction.
        /// </summary>
        private const string Key = "NGeniusPayment";
        /// <summary>
        /// Static, so each address taken in this class gets its own port: 18085 first, then 18086,
        /// and so on.
        /// </summary>
        private static int _port = 18085;
        private readonly Front _front = new Front();
        private readonly IPaymentType _card;
        private readonly string _address = NextAddress();
        private readonly Terminal _terminal;
        private readonly NGeniusPlugin _plugin;

        public PluginTests()
        {
            _card = _front.AddPaymentType(Key);
            _front.AddTipsType(_card);
            _front.OpenCafeSession();
            _terminal = new Terminal(_address, TimeSpan.FromSeconds(1), 100000);
            Save(_address);
            // These are set before the plug-in is built, because it registers itself at once. The
            // Plugin.App PluginContext used further down for its container is a different class.
            Resto.Front.Api.PluginContext.Operations = _front;
            Resto.Front.Api.PluginContext.Notifications = _front;
            _plugin = new NGeniusPlugin();
        }

        public void Dispose()
        {
            _plugin.Dispose();
            _terminal.Dispose();
        }

        [Fact]
        public void StartRegistersThePaymentSystemAndMenuItemAndStopReleasesThem()
        {
            Assert.Equal(Key, _front.PaymentSystems.Single().PaymentSystemKey);
            Assert.Equal("N-Genius: Configuration", _front.Buttons.Keys.Single());
            _plugin.Dispose();
            Assert.Empty(_front.PaymentSystems);
            Assert.Empty(_front.Buttons);
        }

        [Fact]
        public void ApprovedPaymentStoresTheCardData()
        {
            var order = Pay(_front.AddOrder(150), 100);
            var charged = Status();
            Func<Transaction, object> card = t => (t.TransactionDate, t.Sourceid, t.AuthCode, t.PanMasked, t.CardType, t.ReceiptNo);
            // The terminal gets the sum in hundredths, so 100 becomes "10000". Front joins its two
            // report arguments with a space, so the last item checks that the plug-in reports the
            // masked PAN and the card type.
            Assert.Equal(("10000", card(charged), charged.PanMasked + " " + charged.CardType), (charged.Amount, card(Stored(order)), _front.InfoForReports));
        }

        [Fact]
        public void DeclinedPaymentFailsWithTheTerminalsDescriptionAndLeavesItIdle()
        {
            // The terminal is expected to decline 2000 and to hand up its description as the
            // message. It must end idle and leave nothing stored, and Front takes the failed item
            // off the order.
            var error = Assert.Throws<PaymentActionFailedException>(() => Pay(_front.AddOrder(2000), 2000));
            var status = Status();
            Assert.Equal((ResultCode.Declined, status.ResultCodeDescription, false), (status.ResultCode.Value, error.Message, status.InProgress.Value));
            Assert.Empty(_front.ExternalData);
        }

        [Fact]
        public void PaymentWithNoTerminalFailsWithTheConnectionError()
        {
            // No terminal listens on this port. The expected text comes from a direct client call
            // rather than being written into the test.
            var address = NextAddress();
            Save(address);
            var error = Assert.Throws<PaymentActionFailedException>(() => Pay(_front.AddOrder(10), 10));
            Assert.Equal(Client(address).SaleTransaction(new Transaction()).Item2.Message, error.Message);
        }

        [Fact]
        public void ReturnVoidsAPaymentOfTheSameDayAndRefundsOneOfAnEarlierDay()
        {
            var today = Pay(_front.AddOrder(100), 100);
            var sale = Status();
            // With the direct sale on the terminal, the return must throw exactly Exception, since
            // Throws does not match subtypes. Front calls the processor before removing the item,
            // so the same payment can still be returned after the cancel.
            Client(_address).SaleTransaction(new Transaction { Amount = "1", Sourceid = "1" });
            Assert.Throws<Exception>(() => _front.ReturnPayment(today, _card, null));
            Assert.Equal("Cancelled", Client(_address).CancelTransaction().Item1.ResultCodeDescription);
            _front.ReturnPayment(today, _card, null);
            var voided = Status();
            Assert.Equal((TransactionType.Void, true, sale.Sourceid), (voided.Type, voided.Success, voided.VoidOriginalId));
            Assert.Empty(_front.ExternalData);

            var earlier = Pay(_front.AddOrder(100), 100);
            var stored = Stored(earlier);
            // An earlier date in the stored JSON makes the return a refund that carries the stored
            // AuthCode, instead of a void.
            stored.TransactionDate = "01/01/2020";
            _front.ExternalData[(earlier.Id, Key)] = JsonConvert.SerializeObject(stored);
            _front.ReturnPayment(earlier, _card, null);
            var refund = Status();
            Assert.Equal((TransactionType.Refund, true, stored.AuthCode), (refund.Type, refund.Success, refund.RefundApprovalCode));
        }

        [Fact]
        public void ConfirmedTipIsChargedWithThePaymentAndAClearedOneIsNot()
        {
            // The keys 1, 0, . and 5 give a 10.50 card tip, so the terminal charges 100 + 10.50 =
            // 110.50, sent as "11050".
            var order = Pay(ConfirmTip(_front.AddOrder(150), "1", "0", ".", "5"), 100);
            Assert.Equal((10.50m, _card), (order.Donations.Single().Sum, order.Donations.Single().Type));
            Assert.Equal("11050", Status().Amount);

            order = _front.AddOrder(150);
            // The keys 5 then C clear the tip. The card item added with sum 0 ends at 100, the
            // order's 150 less 50 in cash, a value Front can only set through
            // ChangePaymentItemSum.
            _front.AddPayment(order, _front.AddPaymentType("Cash"), 50);
            Pay(ConfirmTip(order, "5", "C"), 0);
            Assert.Equal((100m, "10000"), (order.Payments.Last().Sum, Status().Amount));
            Assert.Empty(order.Donations);
        }

        [Fact]
        public void SavedSettingsTakePaymentsAndTheZReportToTheNewTerminal()
        {
            var address = NextAddress();
            using (new Terminal(address, TimeSpan.FromSeconds(1), 100000))
            {
                var settings = PluginContext.Container.Resolve<ConfigurationViewModel>(new NamedParameter("viewManager", null));
                settings.Address = address;
                settings.Save.Execute().Subscribe();
                Assert.Equal(address, new ConfigurationService<NGeniusConfiguration>().Get().Address);

                Pay(_front.AddOrder(100), 100);
                Assert.Equal("10000", Status(address).Amount);
                // The Z report the test asks for after the session closes is expected to show
                // "Sale 0," although one sale was made on that terminal.
                _front.CloseCafeSession();
                Assert.Contains("Sale 0,", Client(address).Report(ReportType.ZReport).Item1.DisplayText);
            }
        }

        private static string NextAddress() => $"http://127.0.0.1:{_port++}/";

        private static void Save(string address) => new ConfigurationService<NGeniusConfiguration>().Save(new NGeniusConfiguration { Address = address });

        private static NGeniusClient Client(string address) => new NGeniusClient(new NGeniusConfiguration { Address = address });

        private Transaction Status(string address = null) => Client(address ?? _address).StatusTransaction().Item1;

        private Transaction Stored(IOrder order) => JsonConvert.DeserializeObject<Transaction>(_front.ExternalData[(order.Id, Key)]);

        private IOrder Pay(IOrder order, decimal sum)
        {
            _front.Pay(order, _card, sum, null);
            return order;
        }

        private IOrder ConfirmTip(IOrder order, params string[] keys)
        {
            var container = PluginContext.Container;
            var tips = container.Resolve<TipsViewModel>(new NamedParameter("operationService", _front),
                new NamedParameter("order", order), new NamedParameter("tipsService", container.Resolve<ITipsService>()));
            // Single needs exactly one button whose Content is the key. The order is returned so
            // that Pay can follow.
            keys.ToList().ForEach(key => tips.Press.Execute(tips.Buttons.Single(b => b.Content == key)).Subscribe());
            tips.Confirm.Execute().Subscribe();
            return order;
        }
    }
}
