/*
 * Passes order external-data messages through one shared static subject: SendToOrderService pushes
 * a message, and every subscriber to ExternalData receives it.
 */
using System.Reactive.Subjects;
using Plugin.App.Models;

namespace Plugin.App.Helpers
{
    internal static class RxOrderSubject
    {
        public static readonly ISubject<OrderExternalData> ExternalData = new Subject<OrderExternalData>();

        public static void SendToOrderService(this OrderExternalData data)
        {
            ExternalData.OnNext(data);
        }
    }
}
