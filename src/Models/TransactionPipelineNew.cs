/*
 * Input that starts a transaction run, holding the same order id, amount, operation service and
 * view manager that StartTransaction receives.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.App.Models
{
    public class TransactionPipelineNew
    {
        public Guid OrderId { get; set; }

        public decimal Amount { get; set; }

        public IOperationService OperationService { get; set; }

        public IViewManager ViewManager { get; set; }
    }
}
