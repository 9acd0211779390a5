/*
 * Runs a card sale in stages. It posts the sale, polls the status every two seconds while the
 * terminal reports InProgress, then fetches the result by source id. Check turns each error answer
 * into an exception, and any exception ends with Status Failed and the exception kept. Only a
 * failure during polling (Status Process) sends a cancel and waits for the terminal to leave
 * InProgress. The factory gives a new client for each sale, built with the settings current at
 * that time.
 */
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

namespace Plugin.App.Services
{
    /// <summary>
    /// Runs one sale on the terminal of the current settings; a failure while the terminal is busy cancels it.
    /// </summary>
    public class PaymentProcessorService : IPaymentProcessorService
    {
        private readonly Func<INGeniusClient> _clientFactory;

        public PaymentProcessorService(Func<INGeniusClient> clientFactory)
        {
            _clientFactory = clientFactory;
        }

        public TransactionPipelineResult StartTransaction(Guid orderId, decimal amount, IOperationService operationService, IViewManager viewManager)
        {
            var data = new TransactionPipelineData { ViewManager = viewManager };
            var client = _clientFactory();
            try
            {
                // Amount goes in hundredths and is truncated, not rounded: 12.345 becomes "1234".
                data.Transaction = new Transaction
                {
                    Amount = ((int)(amount * 100)).ToString(),
                    Type = TransactionType.Sale,
                    Success = false,
                    Sourceid = operationService.GetSourceId()
                };
                Check(client.SaleTransaction(data.Transaction));
                data.Status = TransactionStatus.Process;
                data.StartAt = DateTimeOffset.UtcNow;
                while (IsInProgress(Check(client.StatusTransaction()), data))
                {
                    Thread.Sleep(TimeSpan.FromSeconds(2));
                }

                // From here on a failure no longer counts as Process, so no cancel is sent for it.
                data.Status = TransactionStatus.Update;
                var result = Check(client.ResultTransaction(data.Transaction.Sourceid));
                // Success must be exactly true; an answer that leaves it out (null) counts as a
                // failure.
                if (result.Success != true)
                {
                    throw new Exception(result.ResultCodeDescription);
                }

                data.Transaction = result;
                data.Status = TransactionStatus.Success;
            }
            catch (Exception ex)
            {
                data.Exception = ex;
                if (data.Status == TransactionStatus.Process)
                {
                    data.Status = TransactionStatus.Canceling;
                    client.CancelTransaction();
                    // Errors of this status call are not checked; a failed call gives a null
                    // Item1, which ends the wait.
                    while (client.StatusTransaction().Item1?.InProgress == true)
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(2));
                    }
                }

                data.Status = TransactionStatus.Failed;
            }

            return new TransactionPipelineResult { Transaction = data.Transaction, Exception = data.Exception, Status = data.Status };
        }

        private static bool IsInProgress(Transaction status, TransactionPipelineData data)
        {
            // Any result code other than the default Approved, such as Declined, ends the sale
            // with a card exception; a missing code passes on to the checks below.
            if (status.ResultCode.HasValue && status.ResultCode.Value != default(ResultCode))
            {
                throw new NGeniusPaymentCardException(status.ResultCodeDescription, status.ResultCodeDescription);
            }

            // A ParameterType asks for the cashier's decision: No ends the sale, while Yes
            // restarts the 40-second clock and keeps polling.
            if (!string.IsNullOrEmpty(status.ParameterType))
            {
                if (!data.ViewManager.ShowYesNoPopup("payment error", status.DisplayText + ". Retry?", null, null))
                {
                    throw new NGeniusPaymentCardException(status.DisplayText, status.DisplayText);
                }

                data.StartAt = DateTimeOffset.UtcNow;
            }

            // The clock runs from the sale's start or the last retry and counts only while
            // InProgress. A status still in progress at 42 s throws, but one reporting done at 42
            // s ends the loop normally.
            if (status.InProgress == true && DateTimeOffset.UtcNow - data.StartAt > TimeSpan.FromSeconds(40))
            {
                throw new TimeoutException("Timeout payment operation, retry?");
            }

            return status.InProgress == true;
        }

        private static Transaction Check(Tuple<Transaction, ErrorMessage> answer)
        {
            if (answer.Item2 != null)
            {
                throw new Exception(answer.Item2.Message);
            }

            return answer.Item1;
        }
    }
}
