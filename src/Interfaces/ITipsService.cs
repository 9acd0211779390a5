/*
 * Tips operations on an order: checking whether plugin tips are configured, adding tips, and
 * recording a tips amount; each reports success as a bool.
 */
using System;
using Resto.Front.Api;

namespace Plugin.App.Interfaces
{
    public interface ITipsService
    {
        bool IsConfigurePluginTips(IOperationService operationService, Guid orderId);

        bool AddTipsToOrder(IOperationService operationService, Guid orderId);

        bool AddTipsInfo(IOperationService operationService, Guid orderId, decimal tipsAmount);
    }
}
