/*
 * Looks up a front payment type by a string key.
 */
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Interfaces
{
    public interface IPaymentService
    {
        IPaymentType GetPayment(string paymentKey);
    }
}
