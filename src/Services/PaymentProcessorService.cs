using System;
using System.Threading;
using Clients.NGenius.Enums;
using Clients.NGenius.Exceptions;
using Clients.NGenius.Interfaces;
using Clients.NGenius.Models;
using Plugin.App.Enums;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Services
{
    /// <summary>
    /// Runs one sale on the terminal of the current settings: New starts it, Process polls it every 2 seconds
    /// with a 40-second deadline from StartAt, Update fetches the result. A failure while the terminal is busy
    /// goes through FailedProcess (cancel) and Canceling (wait until idle) to Failed.
    /// </summary>
    public class PaymentProcessorService : IPaymentProcessorService
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2);
        private static readonly TimeSpan Deadline = TimeSpan.FromSeconds(40);

        private readonly Func<INGeniusClient> _clientFactory;
        private readonly ILogger _logger;

        public PaymentProcessorService(Func<INGeniusClient> clientFactory, ILogger logger)
        {
            _clientFactory = clientFactory;
            _logger = logger;
        }

        public TransactionPipelineResult StartTransaction(Guid orderId, decimal amount, IOperationService operationService, IViewManager viewManager)
        {
            var input = new TransactionPipelineNew
            {
                OrderId = orderId, Amount = amount, OperationService = operationService, ViewManager = viewManager
            };
            var data = new TransactionPipelineData
            {
                Status = TransactionStatus.New, OrderId = orderId, OperationService = operationService, ViewManager = viewManager
            };
            var client = _clientFactory();

            while (data.Status != TransactionStatus.Success && data.Status != TransactionStatus.Failed)
            {
                try
                {
                    Step(client, input, data);
                }
                catch (Exception ex)
                {
                    _logger.Warning("Order {orderId}: sale failed at {status}: {message}", orderId, data.Status, ex.Message);
                    data.Exception = ex;
                    data.Status = data.Status == TransactionStatus.Process ? TransactionStatus.FailedProcess : TransactionStatus.Failed;
                }
            }

            return new TransactionPipelineResult { Transaction = data.Transaction, Exception = data.Exception, Status = data.Status };
        }

        private static void Step(INGeniusClient client, TransactionPipelineNew input, TransactionPipelineData data)
        {
            switch (data.Status)
            {
                case TransactionStatus.New:
                    var sale = new Transaction
                    {
                        Amount = ((int)(input.Amount * 100)).ToString(),
                        Type = TransactionType.Sale,
                        Success = false,
                        Sourceid = input.OperationService.GetSourceId()
                    };
                    Check(client.SaleTransaction(sale));
                    data.Transaction = sale;
                    data.StartAt = DateTimeOffset.UtcNow;
                    data.Status = TransactionStatus.Process;
                    break;

                case TransactionStatus.Process:
                    var status = Check(client.StatusTransaction());
                    if (status.ResultCode.HasValue && status.ResultCode.Value != default(ResultCode))
                    {
                        throw new NGeniusPaymentCardException(status.ResultCodeDescription, status.ResultCodeDescription);
                    }

                    if (!string.IsNullOrEmpty(status.ParameterType))
                    {
                        if (!data.ViewManager.ShowYesNoPopup("payment error", status.DisplayText + ". Retry?", null, null))
                        {
                            throw new NGeniusPaymentCardException(status.DisplayText, status.DisplayText);
                        }

                        data.StartAt = DateTimeOffset.UtcNow;
                    }

                    if (status.InProgress != true)
                    {
                        data.Status = TransactionStatus.Update;
                    }
                    else if (DateTimeOffset.UtcNow - data.StartAt > Deadline)
                    {
                        throw new TimeoutException("Timeout payment operation, retry?");
                    }
                    else
                    {
                        Thread.Sleep(PollInterval);
                    }

                    break;

                case TransactionStatus.Update:
                    var result = Check(client.ResultTransaction(data.Transaction.Sourceid));
                    if (result.Success != true)
                    {
                        throw new Exception(result.ResultCodeDescription);
                    }

                    data.Transaction = result;
                    data.Status = TransactionStatus.Success;
                    break;

                case TransactionStatus.FailedProcess:
                    client.CancelTransaction();
                    data.Status = TransactionStatus.Canceling;
                    break;

                case TransactionStatus.Canceling:
                    var (current, _) = client.StatusTransaction();
                    if (current?.InProgress == true)
                    {
                        Thread.Sleep(PollInterval);
                    }
                    else
                    {
                        data.Status = TransactionStatus.Failed;
                    }

                    break;
            }
        }

        private static Transaction Check(Tuple<Transaction, ErrorMessage> answer)
        {
            var (transaction, error) = answer;
            if (error != null)
            {
                throw new Exception(error.Message);
            }

            return transaction;
        }
    }
}
