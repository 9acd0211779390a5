/*
 * State carried through one transaction run: its current status, the latest terminal transaction,
 * any exception, the front services needed to reach the order and the UI, when it started, and the
 * order id.
 */
using System;
using Clients.NGenius.Models;
using Plugin.App.Enums;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.App.Models
{
    public class TransactionPipelineData
    {
        public TransactionStatus Status { get; set; }

        public Transaction Transaction { get; set; }

        public Exception Exception { get; set; }

        public IOperationService OperationService { get; set; }

        public IViewManager ViewManager { get; set; }

        public DateTimeOffset StartAt { get; set; }

        public Guid OrderId { get; set; }
    }
}
