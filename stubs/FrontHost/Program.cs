// The example host: sets up the in-memory front, starts the plug-in and takes the cashier's commands.
using System;
using System.Collections.Generic;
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
            var card = front.AddPaymentType("NGeniusPayment");
            front.AddTipsType(card);
            front.OpenCafeSession();
            var order = front.AddOrder(150);
            IOrder paid = null;
            PluginContext.Operations = front;
            PluginContext.Notifications = front;
            var plugin = new NGeniusPlugin();
            var commands = new Dictionary<string, Action<string>>
            {
                ["order"] = sum => order = front.AddOrder(decimal.Parse(sum)),
                ["pay"] = sum => { front.Pay(order, card, decimal.Parse(sum), new Program()); paid = order; },
                ["refund"] = _ => front.ReturnPayment(paid, card, new Program()),
                ["menu"] = _ => front.Buttons.Values.Single()((new Program(), null)),
                ["close"] = _ => front.CloseCafeSession(),
                ["quit"] = _ => plugin.Dispose(),
            };
            Console.WriteLine("Commands: " + string.Join(", ", commands.Keys));
            Print(front, order);

            for (var words = new[] { "" }; words[0] != "quit";)
            {
                words = (Console.ReadLine() ?? "quit").Split(' ');
                try
                {
                    commands[words[0]](words.Last());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error: " + ex.Message);
                }

                Print(front, order);
            }
        }

        public bool ShowYesNoPopup(string title, string text, string yesText, string noText)
        {
            Console.WriteLine($"{title}: {text} [y/n]");
            return Console.ReadLine() == "y";
        }

        private static void Print(Front front, IOrder order)
        {
            Console.WriteLine($"Order {order.Number}: sum {order.ResultSum}; payments: {Join(order.Payments.Select(p => p.Sum))}; "
                + $"donations: {Join(order.Donations.Select(d => $"{d.Sum} by {d.Type.PaymentSystemKey}"))}; info for reports: {front.InfoForReports}\n"
                + $"External data: {Join(front.ExternalData)}\nPayment systems: {Join(front.PaymentSystems.Select(p => p.PaymentSystemKey))}; "
                + $"menu: {Join(front.Buttons.Keys)}; cafe sessions: {front.GetCafeSessions().Count()}");
        }

        private static string Join<T>(IEnumerable<T> items) => string.Join(", ", items);
    }
}
