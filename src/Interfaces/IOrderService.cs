/*
 * Reads external data stored on an order under a string key, typed as T.
 */
using System;

namespace Plugin.App.Interfaces
{
    internal interface IOrderService
    {
        T GetExternalData<T>(Guid orderId, string key);
    }
}
