// Stand-in for the front office's plug-in API (Resto.Front.Api): only the members that the plug-in calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>
    /// The class that the front office creates when it loads a plug-in.
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary>
    /// The front office's services, set before the plug-in's entry class is created.
    /// </summary>
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }

        public static INotificationService Notifications { get; set; }
    }

    public interface ICafeSession
    {
        int Number { get; }
    }

    public interface INotificationService
    {
        IObservable<ICafeSession> CafeSessionClosing { get; }
    }

    public interface IOperationService
    {
        /// <summary>
        /// The button stays in the plugins menu until the returned handle is disposed.
        /// </summary>
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter printer)> callback);

        /// <summary>
        /// The payment system stays registered until the returned handle is disposed.
        /// </summary>
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor);

        IEnumerable<ICafeSession> GetCafeSessions();

        /// <summary>
        /// Null for an unknown id.
        /// </summary>
        IOrder TryGetOrderById(Guid orderId);

        ICredentials GetCredentials();

        IEnumerable<IPaymentType> GetPaymentTypes();

        IEnumerable<IDonationType> GetTipsTypesCompatibleWith(IOrder order);

        void ChangePaymentItemSum(decimal sum, bool? isProcessed, bool? isPrepay, IPaymentItem paymentItem, IOrder order, ICredentials credentials);

        void AddDonation(ICredentials credentials, IOrder order, IDonationType donationType, IPaymentType paymentType, decimal sum);

        void AddOrderExternalData(Guid orderId, string key, string value, ICredentials credentials);

        /// <summary>
        /// Null when the order holds nothing under the key.
        /// </summary>
        string TryGetOrderExternalDataByKey(Guid orderId, string key);

        void DeleteOrderExternalData(Guid orderId, string key, ICredentials credentials);
    }

    /// <summary>
    /// A payment system: the front office calls it for the payments of the types bound to its key.
    /// </summary>
    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }

        string PaymentSystemName { get; }

        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);

        bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context);

        void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);

        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);

        void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager);
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }

        int Number { get; }

        decimal ResultSum { get; }

        IList<IPaymentItem> Payments { get; }

        IList<IDonationItem> Donations { get; }
    }

    public interface IPaymentItem
    {
        Guid Id { get; }

        decimal Sum { get; }

        IPaymentType Type { get; }
    }

    public interface IDonationItem
    {
        IDonationType DonationType { get; }

        /// <summary>
        /// The payment type that pays the donation.
        /// </summary>
        IPaymentType Type { get; }

        decimal Sum { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentType
    {
        Guid Id { get; }

        string Name { get; }

        /// <summary>
        /// The key of the payment system that processes payments of this type.
        /// </summary>
        string PaymentSystemKey { get; }
    }

    public interface IDonationType
    {
        Guid Id { get; }

        IEnumerable<IPaymentType> PaymentTypes { get; }
    }

    public interface IPaymentDataContext
    {
        void SetInfoForReports(string data, string cardType);
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IPointOfSale
    {
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser
    {
    }

    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        bool ShowYesNoPopup(string title, string text, string yesText, string noText);
    }

    public interface IReceiptPrinter
    {
    }
}

namespace Resto.Front.Api.Exceptions
{
    /// <summary>
    /// A payment action failed; the front office shows the message to the cashier.
    /// </summary>
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message, bool canRetry) : base(message)
        {
        }
    }
}

namespace Resto.Front.Api.Extensions
{
    public static class OperationServiceExtensions
    {
        /// <summary>
        /// Like TryGetOrderById, but an unknown id throws.
        /// </summary>
        public static IOrder GetOrderById(this IOperationService operationService, Guid orderId)
        {
            return operationService.TryGetOrderById(orderId) ?? throw new ArgumentException("No order " + orderId);
        }
    }
}
