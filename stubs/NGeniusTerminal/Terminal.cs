// Stand-in for the N-Genius card terminal, a device these machines lack: an HTTP server on a loopback address
// that speaks the README's protocol, runs one transaction at a time and presents its own card after a delay.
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
            var address = args.Length > 0 && !args[0].StartsWith("--") ? args[0] : "http://127.0.0.1:8085/";
            var cardSeconds = Option(args, "--card-seconds", 3);
            var limit = Option(args, "--limit", 100000);
            new Terminal(address, TimeSpan.FromSeconds(cardSeconds), limit);
            Console.WriteLine($"Terminal on {address}: the card comes {cardSeconds} s after a start; its limit is {limit}");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private static long Option(string[] args, string name, long value)
        {
            var index = Array.IndexOf(args, name);
            return index >= 0 ? long.Parse(args[index + 1]) : value;
        }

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
                var bytes = Encoding.UTF8.GetBytes(text);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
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
                case "result":
                    return _bySourceId.TryGetValue(path[1], out var transaction)
                        ? transaction
                        : throw new InvalidOperationException("No transaction " + path[1]);
                case "cancel":
                    if (_current != null)
                    {
                        Finish(false, null, "Cancelled");
                    }

                    return _last ?? new JObject { ["InProgress"] = false };
                case "report":
                    return Report();
                default:
                    throw new InvalidOperationException("Unknown command " + path[0]);
            }
        }

        /// <summary>
        /// Once the card delay is over, the transaction in progress is approved or declined.
        /// </summary>
        private void PresentCard()
        {
            if (_current == null || DateTime.UtcNow < _cardAt)
            {
                return;
            }

            var amount = (long)_current["Amount"];
            var approvedSales = _bySourceId.Values.Where(t => (string)t["Type"] == "Sale" && (bool)t["Success"]).ToList();
            switch ((string)_current["Type"])
            {
                case "Sale" when amount > _limit:
                    Finish(false, "Declined", "Declined: over the card limit");
                    return;
                case "Refund":
                    var sale = approvedSales.FirstOrDefault(t => (string)t["AuthCode"] == (string)_current["RefundApprovalCode"]);
                    if (sale == null || amount > (long)sale["Amount"])
                    {
                        Finish(false, "Declined", "Declined: no approved sale of this amount for the approval code");
                        return;
                    }

                    break;
                case "Void":
                    var original = (string)_current["VoidOriginalId"];
                    if (!approvedSales.Any(t => (string)t["Sourceid"] == original) || !_voided.Add(original))
                    {
                        Finish(false, "Declined", "Declined: no approved sale to void");
                        return;
                    }

                    break;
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
            Console.WriteLine($"{_current["Type"]} {_current["Sourceid"]} of {_current["Amount"]}: {description}");
            _last = _current;
            _current = null;
        }

        /// <summary>
        /// The count and total of the approved sales, refunds and voids since the last Z report.
        /// </summary>
        private JObject Report()
        {
            var text = "Z report: " + string.Join("; ", new[] { "Sale", "Refund", "Void" }.Select(type =>
            {
                var done = _sinceReport.Where(t => (string)t["Type"] == type).ToList();
                return $"{type} {done.Count}, total {done.Sum(t => (long)t["Amount"])}";
            }));
            _sinceReport.Clear();
            Console.WriteLine(text);
            return new JObject { ["Success"] = true, ["InProgress"] = false, ["DisplayText"] = text };
        }
    }
}
