/*
 * Groups an order id with the donation type, payment type and amount of one tip.
 */
using System;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Models
{
    public class TipsInformation
    {
        public Guid OrderId { get; set; }

        public IDonationType DonationType { get; set; }

        public IPaymentType PaymentType { get; set; }

        public decimal TipAmount { get; set; }
    }
}
