// Stand-in for the front office itself: a small in-memory front that keeps orders, payment and tips types,
// the cafe session, order external data, menu buttons and payment systems, and does the cashier's steps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.InMemory
{
    public class Front : IOperationService, INotificationService, IPaymentDataContext, ICredentials
    {
        private readonly Subject<ICafeSession> _cafeSessionClosing = new Subject<ICafeSession>();
        private readonly List<Order> _orders = new List<Order>();
        private readonly List<IPaymentType> _paymentTypes = new List<IPaymentType>();
        private readonly List<IDonationType> _tipsTypes = new List<IDonationType>();
        private readonly List<ICafeSession> _cafeSessions = new List<ICafeSession>();

        public Dictionary<string, Action<(IViewManager viewManager, IReceiptPrinter printer)>> Buttons { get; } =
            new Dictionary<string, Action<(IViewManager viewManager, IReceiptPrinter printer)>>();

        public List<IPaymentProcessor> PaymentSystems { get; } = new List<IPaymentProcessor>();

        public Dictionary<(Guid orderId, string key), string> ExternalData { get; } = new Dictionary<(Guid orderId, string key), string>();

        public string InfoForReports { get; private set; }

        public IObservable<ICafeSession> CafeSessionClosing => _cafeSessionClosing;

        public IPaymentType AddPaymentType(string name, string paymentSystemKey)
        {
            var type = new PaymentType { Id = Guid.NewGuid(), Name = name, PaymentSystemKey = paymentSystemKey };
            _paymentTypes.Add(type);
            return type;
        }

        public void AddTipsType(params IPaymentType[] paymentTypes)
        {
            _tipsTypes.Add(new DonationType { Id = Guid.NewGuid(), PaymentTypes = paymentTypes });
        }

        public void OpenCafeSession()
        {
            _cafeSessions.Add(new CafeSession { Number = _cafeSessions.Count + 1 });
        }

        public bool IsCafeSessionOpen => _cafeSessions.Any();

        public IOrder AddOrder(decimal sum)
        {
            var order = new Order { Id = Guid.NewGuid(), Number = _orders.Count + 1, ResultSum = sum };
            _orders.Add(order);
            return order;
        }

        public IPaymentItem AddPayment(IOrder order, IPaymentType type, decimal sum)
        {
            var item = new PaymentItem { Id = Guid.NewGuid(), Type = type, Sum = sum };
            order.Payments.Add(item);
            return item;
        }

        /// <summary>
        /// The cashier adds a payment of the type (a sum of 0 is set by the payment system) and pays it. A
        /// payment that fails is taken off the order again.
        /// </summary>
        public void Pay(IOrder order, IPaymentType type, decimal sum, IViewManager viewManager)
        {
            var processor = PaymentSystems.Single(p => p.PaymentSystemKey == type.PaymentSystemKey);
            var item = AddPayment(order, type, sum);
            try
            {
                processor.OnPaymentAdded(order, item, null, this, null, viewManager, this);
                processor.Pay(item.Sum, this.GetOrderById(order.Id), item, Guid.NewGuid(), null, null, this, null, viewManager, this);
            }
            catch
            {
                order.Payments.Remove(item);
                throw;
            }
        }

        /// <summary>
        /// The cashier returns the order's last payment of the type.
        /// </summary>
        public void ReturnPayment(IOrder order, IPaymentType type, IViewManager viewManager)
        {
            var item = order.Payments.Last(p => p.Type == type);
            PaymentSystems.Single(p => p.PaymentSystemKey == type.PaymentSystemKey)
                .ReturnPayment(item.Sum, order.Id, type.Id, Guid.NewGuid(), null, null, null, viewManager, this);
            order.Payments.Remove(item);
        }

        public void CloseCafeSession()
        {
            _cafeSessionClosing.OnNext(_cafeSessions.Last());
            _cafeSessions.Clear();
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter printer)> callback)
        {
            Buttons.Add(caption, callback);
            return Disposable.Create(() => Buttons.Remove(caption));
        }

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor)
        {
            PaymentSystems.Add(paymentProcessor);
            return Disposable.Create(() => PaymentSystems.Remove(paymentProcessor));
        }

        public IEnumerable<ICafeSession> GetCafeSessions() => _cafeSessions;

        public IOrder TryGetOrderById(Guid orderId) => _orders.FirstOrDefault(o => o.Id == orderId);

        public ICredentials GetCredentials() => this;

        public IEnumerable<IPaymentType> GetPaymentTypes() => _paymentTypes;

        public IEnumerable<IDonationType> GetTipsTypesCompatibleWith(IOrder order) => _tipsTypes;

        public void ChangePaymentItemSum(decimal sum, bool? isProcessed, bool? isPrepay, IPaymentItem paymentItem, IOrder order, ICredentials credentials)
        {
            Check(credentials);
            ((PaymentItem)paymentItem).Sum = sum;
        }

        public void AddDonation(ICredentials credentials, IOrder order, IDonationType donationType, IPaymentType paymentType, decimal sum)
        {
            Check(credentials);
            order.Donations.Add(new DonationItem { DonationType = donationType, Type = paymentType, Sum = sum });
        }

        public void AddOrderExternalData(Guid orderId, string key, string value, ICredentials credentials)
        {
            Check(credentials);
            ExternalData[(orderId, key)] = value;
        }

        public string TryGetOrderExternalDataByKey(Guid orderId, string key)
        {
            return ExternalData.TryGetValue((orderId, key), out var value) ? value : null;
        }

        public void DeleteOrderExternalData(Guid orderId, string key, ICredentials credentials)
        {
            Check(credentials);
            ExternalData.Remove((orderId, key));
        }

        public void SetInfoForReports(string data, string cardType)
        {
            InfoForReports = data + " " + cardType;
        }

        private void Check(ICredentials credentials)
        {
            if (credentials != this)
            {
                throw new UnauthorizedAccessException("Changes to orders need the front's credentials");
            }
        }

        private class Order : IOrder
        {
            public Guid Id { get; set; }

            public int Number { get; set; }

            public decimal ResultSum { get; set; }

            public IList<IPaymentItem> Payments { get; } = new List<IPaymentItem>();

            public IList<IDonationItem> Donations { get; } = new List<IDonationItem>();
        }

        private class PaymentItem : IPaymentItem
        {
            public Guid Id { get; set; }

            public decimal Sum { get; set; }

            public IPaymentType Type { get; set; }
        }

        private class DonationItem : IDonationItem
        {
            public IDonationType DonationType { get; set; }

            public IPaymentType Type { get; set; }

            public decimal Sum { get; set; }
        }

        private class PaymentType : IPaymentType
        {
            public Guid Id { get; set; }

            public string Name { get; set; }

            public string PaymentSystemKey { get; set; }
        }

        private class DonationType : IDonationType
        {
            public Guid Id { get; set; }

            public IEnumerable<IPaymentType> PaymentTypes { get; set; }
        }

        private class CafeSession : ICafeSession
        {
            public int Number { get; set; }
        }
    }
}
