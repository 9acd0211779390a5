// Stand-in for the front office: an in-memory front, with the cashier's steps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.InMemory
{
    public class Front : IOperationService, INotificationService, IPaymentDataContext, ICredentials
    {
        private readonly Subject<ICafeSession> _cafeSessionClosing = new Subject<ICafeSession>();
        private readonly List<IOrder> _orders = new List<IOrder>();
        private readonly List<IPaymentType> _paymentTypes = new List<IPaymentType>();
        private readonly List<IDonationType> _tipsTypes = new List<IDonationType>();
        private readonly List<ICafeSession> _cafeSessions = new List<ICafeSession>();

        public Dictionary<string, Action<(IViewManager, IReceiptPrinter)>> Buttons { get; } = new Dictionary<string, Action<(IViewManager, IReceiptPrinter)>>();

        public List<IPaymentProcessor> PaymentSystems { get; } = new List<IPaymentProcessor>();

        public Dictionary<(Guid orderId, string key), string> ExternalData { get; } = new Dictionary<(Guid orderId, string key), string>();

        public string InfoForReports { get; private set; }

        public IObservable<ICafeSession> CafeSessionClosing => _cafeSessionClosing;

        public IPaymentType AddPaymentType(string paymentSystemKey)
        {
            var type = new PaymentType { Id = Guid.NewGuid(), PaymentSystemKey = paymentSystemKey };
            _paymentTypes.Add(type);
            return type;
        }

        public void AddTipsType(params IPaymentType[] paymentTypes)
        {
            _tipsTypes.Add(new TipsType { PaymentTypes = paymentTypes });
        }

        public void OpenCafeSession() => _cafeSessions.Add(new CafeSession { Number = _cafeSessions.Count + 1 });

        public IOrder AddOrder(decimal sum)
        {
            var order = new Order { Id = Guid.NewGuid(), Number = _orders.Count + 1, ResultSum = sum };
            _orders.Add(order);
            return order;
        }

        public IPaymentItem AddPayment(IOrder order, IPaymentType type, decimal sum)
        {
            var item = new Item { Id = Guid.NewGuid(), Type = type, Sum = sum };
            order.Payments.Add(item);
            return item;
        }

        // The cashier adds a payment and pays it; a failed one is taken off.
        public void Pay(IOrder order, IPaymentType type, decimal sum, IViewManager viewManager)
        {
            var item = AddPayment(order, type, sum);
            try
            {
                PaymentSystem(type).OnPaymentAdded(order, item, null, this, null, viewManager, this);
                PaymentSystem(type).Pay(item.Sum, order, item, Guid.NewGuid(), null, null, this, null, viewManager, this);
            }
            catch
            {
                order.Payments.Remove(item);
                throw;
            }
        }

        public void ReturnPayment(IOrder order, IPaymentType type, IViewManager viewManager)
        {
            var item = order.Payments.Last(p => p.Type == type);
            PaymentSystem(type).ReturnPayment(item.Sum, order.Id, type.Id, Guid.NewGuid(), null, null, null, viewManager, this);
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
            ((Item)paymentItem).Sum = sum;
        }

        public void AddDonation(ICredentials credentials, IOrder order, IDonationType donationType, IPaymentType paymentType, decimal sum)
        {
            order.Donations.Add(new Item { Type = paymentType, Sum = sum });
        }

        public void AddOrderExternalData(Guid orderId, string key, string value, ICredentials credentials)
        {
            ExternalData[(orderId, key)] = value;
        }

        public string TryGetOrderExternalDataByKey(Guid orderId, string key)
        {
            return ExternalData.TryGetValue((orderId, key), out var value) ? value : null;
        }

        public void DeleteOrderExternalData(Guid orderId, string key, ICredentials credentials)
        {
            ExternalData.Remove((orderId, key));
        }

        public void SetInfoForReports(string data, string cardType) => InfoForReports = data + " " + cardType;

        private IPaymentProcessor PaymentSystem(IPaymentType type)
        {
            return PaymentSystems.Single(p => p.PaymentSystemKey == type.PaymentSystemKey);
        }

        private class Order : IOrder
        {
            public Guid Id { get; set; }

            public int Number { get; set; }

            public decimal ResultSum { get; set; }

            public IList<IPaymentItem> Payments { get; } = new List<IPaymentItem>();

            public IList<IDonationItem> Donations { get; } = new List<IDonationItem>();
        }

        private class Item : IPaymentItem, IDonationItem
        {
            public Guid Id { get; set; }

            public decimal Sum { get; set; }

            public IPaymentType Type { get; set; }
        }

        private class PaymentType : IPaymentType
        {
            public Guid Id { get; set; }

            public string PaymentSystemKey { get; set; }
        }

        private class TipsType : IDonationType
        {
            public IEnumerable<IPaymentType> PaymentTypes { get; set; }
        }

        private class CafeSession : ICafeSession
        {
            public int Number { get; set; }
        }
    }
}
