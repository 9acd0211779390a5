/*
 * Connects the front's payment-processor hooks to the N-Genius card terminal. Pay adds plugin tips
 * to the order, sends the payment sum plus tip donations to the transaction service, and on
 * success stores the card transaction on the order through RxOrderSubject. ReturnPayment reads
 * that stored transaction back, chooses a void or a refund by its date, starts it on the terminal
 * through the client and polls the status, using _currentTime as the deadline that PaymentCheck
 * may push back. Configuration and client are both replaced whenever the configuration service
 * reports a change. OnPaymentAdded opens the tips dialog; the remaining hooks are empty or return
 * false.
 */
using Autofac;
using Clients.NGenius.Enums;
using Clients.NGenius.Exceptions;
using Clients.NGenius.Interfaces;
using Clients.NGenius.Models;
using Plugin.App.Enums;
using Plugin.App.Extensions;
using Plugin.App.Helpers;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using System;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Threading;
using Serilog;

namespace Plugin.App.Processors
{
    [Precreation]
    internal class NGeniusProcessor : MarshalByRefObject, IPaymentProcessor
    {
        private readonly ILogger _logger;
        private readonly IOperationService _operationService;
        private readonly IViewService _viewService;
        private readonly IOrderService _orderService;
        private readonly IPaymentService _paymentService;
        private readonly ITipsService _tipsService;
        private readonly ICredentials _credentials;
        /// <summary>
        /// Payment type found under this processor's own key; donations whose type id equals its id
        /// are counted as tips, and null turns off tip handling in Pay and OnPaymentAdded.
        /// </summary>
        private readonly IPaymentType _tipPaymentType;
        private readonly IPaymentProcessorService _processorService;
        /// <summary>
        /// UTC deadline for the ReturnPayment polling loop, set 40 seconds ahead at the start of
        /// Pay and ReturnPayment and moved again when the cashier chooses retry in PaymentCheck.
        /// </summary>
        private DateTime _currentTime;
        /// <summary>
        /// Configuration and client are swapped together in the Changed handler, so Debug checks
        /// and terminal calls after a change both see the new settings.
        /// </summary>
        private NGeniusConfiguration _configuration;
        private INGeniusClient _client;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// Key used both to look up the tip payment type and to store and read the card transaction
        /// in the order's external data.
        /// </summary>
        public string PaymentSystemKey => "NGeniusPayment";

        public string PaymentSystemName => "N-Genius payment type";

        /// <summary>
        /// Starts from the configuration the service holds now and the injected client; the Changed
        /// subscription replaces both later.
        /// </summary>
        public NGeniusProcessor(
            ConfigurationService<NGeniusConfiguration> configurationService,
            ILogger logger,
            INGeniusClient nGeniusClient,
            IViewService viewService,
            IOrderService orderService,
            IOperationService operationService,
            IPaymentService paymentService,
            ITipsService tipsService,
            ICredentials credentials,
            IPaymentProcessorService processorService)
        {
            _logger = logger;
            _tipsService = tipsService;
            _client = nGeniusClient;
            _viewService = viewService;
            _orderService = orderService;
            _operationService = operationService;
            _paymentService = paymentService;
            _configuration = configurationService.Get();
            _credentials = credentials;
            _processorService = processorService;
            // The tip payment type is looked up once here and is not refreshed when the
            // configuration changes.
            _tipPaymentType = _paymentService.GetPayment(PaymentSystemKey);

            // The subscription is kept in _disposables.
            configurationService.Changed
                .Subscribe(config =>
                {
                    _configuration = config;
                    // The new client is resolved from the Autofac container with the new
                    // configuration passed as the named parameter "configuration".
                    _client = PluginContext.Container.Resolve<INGeniusClient>(new NamedParameter("configuration", config));
                })
                .DisposeWith(_disposables);
        }

        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            // Pay itself has no polling loop here; it only resets the shared deadline to 40
            // seconds from now.
            _currentTime = DateTime.UtcNow.AddSeconds(40);

            if (_configuration.Debug)
            {
                _logger.Warning("Create transaction payment:\r\nOrder: {0}\r\nResult sum: {1}\r\nNGenius sum: {2}",
                    order.Number, order.ResultSum, paymentItem.Sum);
            }

            // When tips were added, the order is read again so that Donations below includes the
            // new tip.
            if (_tipsService.AddTipsToOrder(operationService, order.Id))
            {
                order = operationService.GetOrderById(order.Id);
            }

            // Example: a payment item of 100 and one tip donation of 15 of the tip type gives an
            // amount of 115; with no tip payment type the amount stays 100.
            var amount = _tipPaymentType != null
                ? paymentItem.Sum + order.Donations
                    .Where(q => q.Type.Id == _tipPaymentType.Id)
                    .Sum(s => s.Sum)
                : paymentItem.Sum;

            var result = _processorService.StartTransaction(order.Id, amount, operationService, viewManager);

            // Any exception from the transaction run is turned into a PaymentActionFailedException
            // carrying only its message.
            if (result.Exception != null)
            {
                throw new PaymentActionFailedException(result.Exception.Message, false);
            }

            // Only an explicit true counts as success; a null transaction or a null Success goes
            // to the else branch, which throws with the result description, null when there is no
            // transaction.
            if (result.Transaction?.Success == true)
            {
                // The masked card number and card type are handed to the payment context for
                // reports.
                context.SetInfoForReports(result.Transaction.PanMasked, result.Transaction.CardType);

                // A new Transaction copies only date, source id, auth code, masked PAN, card type
                // and receipt number; ReturnPayment later reads external data under the same order
                // id and key and uses TransactionDate, AuthCode and Sourceid from it.
                new OrderExternalData
                {
                    ExternalData = new Transaction
                    {
                        TransactionDate = result.Transaction.TransactionDate,
                        Sourceid = result.Transaction.Sourceid,
                        AuthCode = result.Transaction.AuthCode,
                        PanMasked = result.Transaction.PanMasked,
                        CardType = result.Transaction.CardType,
                        ReceiptNo = result.Transaction.ReceiptNo
                    },
                    Key = PaymentSystemKey,
                    OrderId = order.Id,
                    Operation = ExternalDataOperation.Add
                }.SendToOrderService();
            }
            else
            {
                throw new PaymentActionFailedException(result.Transaction?.ResultCodeDescription, false);
            }
        }

        /// <summary>
        /// Reads one status reply and decides whether polling goes on: true while the terminal
        /// reports InProgress, false when it does not or when InProgress is null. It throws a plain
        /// Exception on a client error, and NGeniusPaymentCardException on a failing result code or
        /// a prompt the cashier declines.
        /// </summary>
        private bool PaymentCheck(Tuple<Transaction, ErrorMessage> result, IViewManager viewManager)
        {
            _logger.Information("Run method {0}", nameof(PaymentCheck));

            var (transaction, error) = result;

            if (error != null)
            {
                throw new Exception(error.Message);
            }

            // A result code counts as failure only when it is present and differs from the enum's
            // default value.
            if (transaction.ResultCode.HasValue && transaction.ResultCode.Value != default(ResultCode))
            {
                throw new NGeniusPaymentCardException(transaction.ResultCodeDescription, transaction.ResultCodeDescription);
            }

            // A non-empty ParameterType is shown to the cashier as DisplayText in a Yes/No popup
            // asking whether to retry.
            if (!string.IsNullOrEmpty(transaction.ParameterType))
            {
                if (viewManager.ShowYesNoPopup("payment error", transaction.DisplayText + ". Retry?", null, null))
                {
                    // Retry pushes the deadline 40 seconds ahead so the polling loop in
                    // ReturnPayment does not time out while the cashier was answering.
                    _currentTime = DateTime.UtcNow.AddSeconds(40);
                    return transaction.InProgress ?? false;
                }

                throw new NGeniusPaymentCardException(transaction.DisplayText, transaction.DisplayText);
            }

            // A null InProgress counts as finished and ends the polling loop.
            return transaction.InProgress ?? false;
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            // Reverses a payment on the terminal using the transaction stored on the order when it
            // was paid, then removes that record from the order on success.
            try
            {
                // The deadline is 40 seconds from the start, in UTC as in Pay and PaymentCheck.
                _currentTime = DateTime.UtcNow.AddSeconds(40);

                // orderId.Value throws InvalidOperationException when no order id is given, before
                // the try has any terminal work to cancel.
                var order = _operationService.TryGetOrderById(orderId.Value);
                // The original transaction is read from the order under PaymentSystemKey, where
                // Pay stored it.
                var originTransaction = _orderService.GetExternalData<Transaction>(order.Id, PaymentSystemKey);

                if (_configuration.Debug)
                {
                    _logger?.Warning("[{method}] Get origin transaction data from order {number} - @{data}",
                        nameof(ReturnPayment), order.Number, originTransaction);
                    _logger?.Warning("[{method}] Create transaction ReturnPayment, order - {number}; sum - {sum}",
                        nameof(ReturnPayment), order.Number, sum);
                }

                // Example: an original dated today gives a difference of zero and a Void; one
                // dated yesterday or earlier gives at least one day and a Refund. Today comes from
                // local time, while the stored date is parsed as written.
                var today = DateTime.Now.Date;
                // A date not in dd/MM/yyyy form makes ParseExact throw FormatException, which the
                // PaymentActionFailedException catch below does not handle.
                var originDate = DateTime.ParseExact(originTransaction.TransactionDate, "dd/MM/yyyy",
                    CultureInfo.InvariantCulture);
                var timeDifference = today - originDate.Date;
                var refundType = timeDifference >= TimeSpan.FromDays(1)
                    ? TransactionType.Refund
                    : TransactionType.Void;

                if (_configuration.Debug)
                {
                    _logger?.Warning("[{method}] Get TimeDifference {time} use type refund - {type}",
                        nameof(ReturnPayment), timeDifference, refundType);
                }

                // Amount is sent in minor units as a whole-number string, cut toward zero: 12.345
                // becomes "1234". Sourceid is a fresh id from GetSourceId and is later used to
                // fetch this transaction's result.
                var refundTransaction = new Transaction
                {
                    Amount = ((int)(sum * 100)).ToString(),
                    Type = refundType,
                    Success = false,
                    Sourceid = _operationService.GetSourceId(),
                    RefundApprovalCode = originTransaction.AuthCode,
                    VoidOriginalId = originTransaction.Sourceid
                };

                // The terminal status is read before anything is started, to check that the
                // terminal is idle.
                var (status, statusError) = _client.StatusTransaction();

                if (statusError != null)
                {
                    _logger?.Warning("Refund error smg {0}", statusError.Message);
                    throw new PaymentActionFailedException(statusError.Message, false);
                }

                // When InProgress is present, the terminal is free only if it is false; when it is
                // null, the terminal counts as free unless Success is true.
                var canStartRefund = status.InProgress.HasValue
                    ? !status.InProgress.Value
                    : !(status.Success ?? false);

                // A busy terminal fails the refund past the cancelling catch below.
                if (canStartRefund)
                {
                    // The refund reply itself is discarded; only its error is checked, and the
                    // outcome is read later through ResultTransaction.
                    var (_, refundError) = _client.RefundTransaction(refundTransaction);

                    if (refundError != null)
                    {
                        throw new PaymentActionFailedException(refundError.Message, false);
                    }
                }
                else
                {
                    throw new Exception("The terminal is busy");
                }

                // Checks the status at once and then every 2 seconds while the terminal reports
                // InProgress; past the deadline a PaymentActionFailedException goes to the catch.
                // A client error makes PaymentCheck throw a plain Exception, which that catch does
                // not handle.
                while (PaymentCheck(_client.StatusTransaction(), viewManager))
                {
                    Thread.Sleep(TimeSpan.FromSeconds(2));

                    if (DateTime.UtcNow > _currentTime)
                    {
                        throw new PaymentActionFailedException("Timeout payment operation, retry?", false);
                    }
                }

                // The final result is fetched by the refund's own source id, not by the
                // original's.
                var (resultTransaction, resultError) = _client.ResultTransaction(refundTransaction.Sourceid);

                if (resultError != null)
                {
                    throw new PaymentActionFailedException(resultError.Message, false);
                }

                // As in Pay, only an explicit true counts as success.
                if (resultTransaction.Success == true)
                {
                    context.SetInfoForReports(resultTransaction.PanMasked, resultTransaction.CardType);

                    // The Remove message carries the refund result, with the same key and order id
                    // that Pay used when adding.
                    new OrderExternalData
                    {
                        ExternalData = resultTransaction,
                        Key = PaymentSystemKey,
                        OrderId = order.Id,
                        Operation = ExternalDataOperation.Remove
                    }.SendToOrderService();
                }
                else
                {
                    throw new PaymentActionFailedException(resultTransaction.ResultCodeDescription, false);
                }
            }
            catch (PaymentActionFailedException)
            {
                // Every such failure, including the timeout, cancels the terminal transaction and waits
                // for it to finish before rethrowing.
                _client.CancelTransaction();

                // This wait has no deadline; it runs until the status stops reporting InProgress,
                // and if PaymentCheck throws here, that new exception replaces the one being
                // rethrown.
                while (PaymentCheck(_client.StatusTransaction(), viewManager))
                {
                    Thread.Sleep(TimeSpan.FromSeconds(2));
                }

                // A bare throw rethrows the original exception with its stack trace.
                throw;
            }
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // The tips dialog opens only when a tip payment type exists, plugin tips are
            // configured for the order and no donation of that type is on the order yet.
            if (_tipPaymentType != null && _tipsService.IsConfigurePluginTips(operationService, order.Id)
                && order.Donations.All(q => q.Type.Id != _tipPaymentType.Id))
            {
                // A zero-sum item is first filled with what is left to pay: a result sum of 120
                // with other payments of 50 sets it to 70, and the order is read again so the
                // dialog sees the new sum.
                if (paymentItem.Sum == 0)
                {
                    var remainingSum = order.ResultSum - order.Payments
                        .Where(q => q.Id != paymentItem.Id)
                        .Sum(q => q.Sum);

                    // The change is made with the injected credentials rather than the cashier's.
                    operationService.ChangePaymentItemSum(remainingSum, null, null, paymentItem, order, _credentials);
                    order = operationService.GetOrderById(order.Id);
                }

                _viewService.ShowTipsDialog(operationService, order, _tipsService);
            }
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            return false;
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            return false;
        }
    }
}
