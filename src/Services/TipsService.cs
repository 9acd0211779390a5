/*
 * Holds at most one pending tip per order in memory, keyed by order id. AddTipsInfo replaces any
 * earlier entry, and AddTipsToOrder posts the entry as a donation and then removes it. The
 * donation type is the order's first compatible tips type that accepts the NGeniusPayment payment
 * type. The same lookup serves both the configuration check and the recording of a tip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;

namespace Plugin.App.Services
{
    /// <summary>
    /// Keeps the tip entered for an order until Pay adds it to the order as a donation paid by N-Genius.
    /// </summary>
    public class TipsService : ITipsService
    {
        private const string PaymentKey = "NGeniusPayment";

        private readonly IPaymentService _paymentService;
        private readonly ICredentials _credentials;
        private readonly Dictionary<Guid, TipsInformation> _tips = new Dictionary<Guid, TipsInformation>();

        public TipsService(IPaymentService paymentService, ICredentials credentials)
        {
            _paymentService = paymentService;
            _credentials = credentials;
        }

        public bool IsConfigurePluginTips(IOperationService operationService, Guid orderId)
        {
            return GetTipsType(operationService, orderId) != null;
        }

        public bool AddTipsInfo(IOperationService operationService, Guid orderId, decimal tipsAmount)
        {
            // The old entry is removed first, so entering zero clears a pending tip and returns
            // false.
            _tips.Remove(orderId);
            if (tipsAmount == 0)
            {
                return false;
            }

            _tips[orderId] = new TipsInformation
            {
                OrderId = orderId,
                DonationType = GetTipsType(operationService, orderId),
                PaymentType = _paymentService.GetPayment(PaymentKey),
                TipAmount = tipsAmount
            };
            return true;
        }

        public bool AddTipsToOrder(IOperationService operationService, Guid orderId)
        {
            if (!_tips.TryGetValue(orderId, out var tips))
            {
                return false;
            }

            // The donation and payment types are the ones found when the tip was entered, not
            // looked up again.
            operationService.AddDonation(_credentials, operationService.GetOrderById(orderId), tips.DonationType, tips.PaymentType, tips.TipAmount);
            _tips.Remove(orderId);
            return true;
        }

        private IDonationType GetTipsType(IOperationService operationService, Guid orderId)
        {
            var paymentType = _paymentService.GetPayment(PaymentKey);
            // If the payment type is not configured, or no tips type accepts it, the result is
            // null and IsConfigurePluginTips gives false.
            return paymentType == null
                ? null
                : operationService.GetTipsTypesCompatibleWith(operationService.GetOrderById(orderId))
                    .FirstOrDefault(t => t.PaymentTypes.Any(p => p.Id == paymentType.Id));
        }
    }
}
