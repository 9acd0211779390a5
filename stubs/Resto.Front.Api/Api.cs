// Stand-in for the front office's API: the members that the plug-in calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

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
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter printer)> callback);

        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor);

        IEnumerable<ICafeSession> GetCafeSessions();

        IOrder TryGetOrderById(Guid orderId);

        ICredentials GetCredentials();

        IEnumerable<IPaymentType> GetPaymentTypes();

        IEnumerable<IDonationType> GetTipsTypesCompatibleWith(IOrder order);

        void ChangePaymentItemSum(decimal sum, bool? isProcessed, bool? isPrepay, IPaymentItem paymentItem, IOrder order, ICredentials credentials);

        void AddDonation(ICredentials credentials, IOrder order, IDonationType donationType, IPaymentType paymentType, decimal sum);

        void AddOrderExternalData(Guid orderId, string key, string value, ICredentials credentials);

        string TryGetOrderExternalDataByKey(Guid orderId, string key);

        void DeleteOrderExternalData(Guid orderId, string key, ICredentials credentials);
    }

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
        // The payment type that pays the donation.
        IPaymentType Type { get; }

        decimal Sum { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentType
    {
        Guid Id { get; }

        string PaymentSystemKey { get; }
    }

    public interface IDonationType
    {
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
        public static IOrder GetOrderById(this IOperationService operationService, Guid orderId)
        {
            return operationService.TryGetOrderById(orderId) ?? throw new ArgumentException("No order " + orderId);
        }
    }
}
