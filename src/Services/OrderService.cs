/*
 * Writes order external data on the host as each message arrives on RxOrderSubject.ExternalData.
 * An Add stores the value serialized as JSON under the order's key, and any other operation
 * deletes that key; both use the start-up credentials. GetExternalData reads a key back and
 * deserializes it, giving default(T) when nothing is stored.
 */
using System;
using Newtonsoft.Json;
using Plugin.App.Enums;
using Plugin.App.Helpers;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;

namespace Plugin.App.Services
{
    /// <summary>
    /// Stores the data sent through RxOrderSubject on the orders as JSON, until the plug-in stops.
    /// </summary>
    internal class OrderService : IOrderService, IDisposable
    {
        private readonly IOperationService _operationService;
        private readonly ICredentials _credentials;
        private readonly IDisposable _subscription;

        public OrderService(IOperationService operationService, ICredentials credentials)
        {
            _operationService = operationService;
            _credentials = credentials;
            // The subscription starts in the constructor, which is why the plug-in registers this
            // service with AutoActivate; Dispose ends it.
            _subscription = RxOrderSubject.ExternalData.Subscribe(Handle);
        }

        public T GetExternalData<T>(Guid orderId, string key)
        {
            var json = _operationService.TryGetOrderExternalDataByKey(orderId, key);
            return json == null ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        public void Dispose() => _subscription.Dispose();

        private void Handle(OrderExternalData data)
        {
            if (data.Operation == ExternalDataOperation.Add)
            {
                _operationService.AddOrderExternalData(data.OrderId, data.Key, JsonConvert.SerializeObject(data.ExternalData), _credentials);
            }
            else
            {
                _operationService.DeleteOrderExternalData(data.OrderId, data.Key, _credentials);
            }
        }
    }
}
