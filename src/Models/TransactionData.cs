/*
 * Pairs a terminal transaction with the order it belongs to and a failure flag.
 */
using System;
using Clients.NGenius.Models;

namespace Plugin.App.Models
{
    public class TransactionData
    {
        public Transaction Transaction { get; set; }

        public bool IsFailed { get; set; }

        public Guid OrderId { get; set; }
    }
}
