// The example: does the front office's part and nothing more. It sets up the in-memory front, starts the
// plug-in, and reads the cashier's commands from standard input.
using System;
using System.Globalization;
using System.Linq;
using Plugin.App;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.InMemory;
using Resto.Front.Api.UI;

namespace FrontHost
{
    public class Program : IViewManager
    {
        public static void Main()
        {
            var front = new Front();
            var card = front.AddPaymentType("N-Genius", "NGeniusPayment");
            front.AddTipsType(card);
            front.OpenCafeSession();
            var order = front.AddOrder(150);
            IOrder paid = null;
            var viewManager = new Program();
            PluginContext.Operations = front;
            PluginContext.Notifications = front;
            var plugin = new NGeniusPlugin();
            Console.WriteLine("Commands: order SUM, pay SUM (0 is the rest), refund, menu, close, quit");
            Print(front, order);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    switch (words.FirstOrDefault())
                    {
                        case "order":
                            order = front.AddOrder(decimal.Parse(words[1], CultureInfo.InvariantCulture));
                            break;
                        case "pay":
                            front.Pay(order, card, decimal.Parse(words[1], CultureInfo.InvariantCulture), viewManager);
                            paid = order;
                            break;
                        case "refund":
                            front.ReturnPayment(paid, card, viewManager);
                            break;
                        case "menu":
                            front.Buttons.Values.Single()((viewManager, null));
                            break;
                        case "close":
                            front.CloseCafeSession();
                            break;
                        case "quit":
                            plugin.Dispose();
                            break;
                        default:
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error: " + ex.Message);
                }

                Print(front, order);
                if (words[0] == "quit")
                {
                    return;
                }
            }
        }

        public bool ShowYesNoPopup(string title, string text, string yesText, string noText)
        {
            Console.WriteLine($"{title}: {text} [y/n]");
            return Console.ReadLine()?.Trim() == "y";
        }

        private static void Print(Front front, IOrder order)
        {
            Console.WriteLine($"Order {order.Number}: sum {order.ResultSum}; payments: "
                + string.Join(", ", order.Payments.Select(p => $"{p.Type.Name} {p.Sum}"))
                + "; donations: " + string.Join(", ", order.Donations.Select(d => $"{d.Sum} by {d.Type.Name}")));
            Console.WriteLine($"Info for reports: {front.InfoForReports}");
            foreach (var data in front.ExternalData)
            {
                Console.WriteLine($"External data of order {front.TryGetOrderById(data.Key.orderId).Number}, {data.Key.key}: {data.Value}");
            }

            Console.WriteLine($"Payment systems: {string.Join(", ", front.PaymentSystems.Select(p => p.PaymentSystemKey))}; "
                + $"menu: {string.Join(", ", front.Buttons.Keys)}; cafe session open: {front.IsCafeSessionOpen}");
        }
    }
}
