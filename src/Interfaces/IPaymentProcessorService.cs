/*
 * Contract for running one terminal transaction for an order's amount and returning the
 * transaction, any exception and a status.
 */
using System;
using Plugin.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.App.Interfaces
{
    public interface IPaymentProcessorService
    {
        TransactionPipelineResult StartTransaction(Guid orderId, decimal amount, IOperationService operationService, IViewManager viewManager);
    }
}
