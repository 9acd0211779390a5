/*
 * Finds the host's payment type whose payment-system key matches the given key; it takes the first
 * match and gives null when none matches.
 */
using System.Linq;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Services
{
    public class PaymentService : IPaymentService
    {
        private readonly IOperationService _operationService;

        public PaymentService(IOperationService operationService) => _operationService = operationService;

        public IPaymentType GetPayment(string paymentKey)
        {
            return _operationService.GetPaymentTypes().FirstOrDefault(t => t.PaymentSystemKey == paymentKey);
        }
    }
}
