/*
 * Outcome returned by StartTransaction; NGeniusProcessor.Pay checks Exception first and then
 * Transaction.Success, and does not read Status.
 */
using System;
using Clients.NGenius.Models;
using Plugin.App.Enums;

namespace Plugin.App.Models
{
    public class TransactionPipelineResult
    {
        public Transaction Transaction { get; set; }

        public Exception Exception { get; set; }

        public TransactionStatus Status { get; set; }
    }
}
