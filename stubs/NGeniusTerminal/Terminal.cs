// Stand-in for the N-Genius card terminal: the README's protocol on a loopback address.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NGeniusTerminal
{
    public class Terminal : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly TimeSpan _cardDelay;
        private readonly long _limit;
        private readonly Dictionary<string, JObject> _bySourceId = new Dictionary<string, JObject>();
        private readonly HashSet<string> _voided = new HashSet<string>();
        private readonly List<JObject> _sinceReport = new List<JObject>();
        private JObject _current;
        private JObject _last;
        private DateTime _cardAt;
        private int _receiptNo;

        public Terminal(string address, TimeSpan cardDelay, long limit)
        {
            _cardDelay = cardDelay;
            _limit = limit;
            _listener.Prefixes.Add(address);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : "http://127.0.0.1:8085/";
            var cardSeconds = args.Length > 1 ? int.Parse(args[1]) : 3;
            var limit = args.Length > 2 ? long.Parse(args[2]) : 100000;
            new Terminal(address, TimeSpan.FromSeconds(cardSeconds), limit);
            Console.WriteLine($"Terminal on {address}, card after {cardSeconds} s, limit {limit}");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose() => _listener.Close();

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                var path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                JObject answer;
                try
                {
                    PresentCard();
                    answer = Answer(path, JObject.Parse(body));
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 400;
                    answer = new JObject { ["Message"] = ex.Message };
                }

                var text = answer.ToString(Formatting.None);
                Console.WriteLine($"{string.Join("/", path)} {body} -> {context.Response.StatusCode} {text}");
                context.Response.Close(Encoding.UTF8.GetBytes(text), false);
            }
        }

        private JObject Answer(string[] path, JObject request)
        {
            switch (path[0])
            {
                case "transaction":
                    if (_current != null)
                    {
                        throw new InvalidOperationException("Busy with transaction " + _current["Sourceid"]);
                    }

                    request["InProgress"] = true;
                    request["Success"] = false;
                    _current = _bySourceId[(string)request["Sourceid"]] = request;
                    _cardAt = DateTime.UtcNow + _cardDelay;
                    return request;
                case "status":
                    return _current ?? _last ?? new JObject { ["InProgress"] = false };
                case "cancel":
                    if (_current != null)
                    {
                        Finish(false, null, "Cancelled");
                    }

                    goto case "status";
                case "result":
                    return _bySourceId.TryGetValue(path[1], out var transaction)
                        ? transaction
                        : throw new InvalidOperationException("No transaction " + path[1]);
                case "report":
                    return Report();
                default:
                    throw new InvalidOperationException("Unknown command " + path[0]);
            }
        }

        // Once the card is presented, the transaction in progress is approved or declined.
        private void PresentCard()
        {
            if (_current == null || DateTime.UtcNow < _cardAt)
            {
                return;
            }

            var amount = (long)_current["Amount"];
            var sales = _bySourceId.Values.Where(t => (string)t["Type"] == "Sale" && (bool)t["Success"]);
            var original = (string)_current["VoidOriginalId"];
            var type = (string)_current["Type"];
            var refusal = type == "Sale" ? (amount > _limit ? "over the card limit" : null)
                : type == "Refund" ? (sales.Any(t => (string)t["AuthCode"] == (string)_current["RefundApprovalCode"] && amount <= (long)t["Amount"]) ? null : "no approved sale of this amount for its approval code")
                : sales.Any(t => (string)t["Sourceid"] == original) && _voided.Add(original) ? null : "no approved sale to void";
            if (refusal != null)
            {
                Finish(false, "Declined", "Declined: " + refusal);
                return;
            }

            _current["AuthCode"] = (++_receiptNo * 7919 % 1000000).ToString("D6");
            _current["ReceiptNo"] = _receiptNo.ToString();
            _current["PanMasked"] = "************4242";
            _current["CardType"] = "VISA";
            _current["TransactionDate"] = DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            _sinceReport.Add(_current);
            Finish(true, "Approved", "Approved");
        }

        private void Finish(bool success, string resultCode, string description)
        {
            _current["Success"] = success;
            _current["InProgress"] = false;
            _current["ResultCode"] = resultCode;
            _current["ResultCodeDescription"] = description;
            _last = _current;
            _current = null;
        }

        private JObject Report()
        {
            var text = "Z report: " + string.Join("; ", new[] { "Sale", "Refund", "Void" }.Select(type =>
            {
                var done = _sinceReport.Where(t => (string)t["Type"] == type).ToList();
                return $"{type} {done.Count}, total {done.Sum(t => (long)t["Amount"])}";
            }));
            _sinceReport.Clear();
            return new JObject { ["Success"] = true, ["InProgress"] = false, ["DisplayText"] = text };
        }
    }
}
