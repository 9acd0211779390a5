/*
 * Sends each terminal command as an HTTP POST of JSON to the configured address and reads the
 * answer as a Transaction. The call returns a pair holding either that transaction or an
 * ErrorMessage, and never throws. Sale and refund post the given transaction to the same
 * "transaction" path, while status, result, cancel and report post an empty object. An HTTP error
 * status that comes with a body turns that body into the ErrorMessage. Any other failure puts the
 * exception's message there.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Clients.NGenius.Enums;
using Clients.NGenius.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Clients.NGenius.Interfaces
{
    public interface INGeniusClient
    {
        Tuple<Transaction, ErrorMessage> SaleTransaction(Transaction transaction);

        Tuple<Transaction, ErrorMessage> RefundTransaction(Transaction transaction);

        Tuple<Transaction, ErrorMessage> StatusTransaction();

        Tuple<Transaction, ErrorMessage> ResultTransaction(string sourceId);

        Tuple<Transaction, ErrorMessage> CancelTransaction();

        Tuple<Transaction, ErrorMessage> Report(ReportType reportType);
    }
}

namespace Clients.NGenius
{
    /// <summary>
    /// Speaks the README's protocol with the terminal; no call throws.
    /// </summary>
    public class NGeniusClient : Interfaces.INGeniusClient
    {
        /// <summary>
        /// Leaves null properties out of requests and writes enums by name, so Type goes out as
        /// "Sale" rather than 0; answers are read with the same settings, so names map back to the
        /// enums.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter() }
        };

        private readonly NGeniusConfiguration _configuration;

        public NGeniusClient(NGeniusConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Tuple<Transaction, ErrorMessage> SaleTransaction(Transaction transaction) => Send("transaction", transaction);

        public Tuple<Transaction, ErrorMessage> RefundTransaction(Transaction transaction) => Send("transaction", transaction);

        public Tuple<Transaction, ErrorMessage> StatusTransaction() => Send("status");

        /// <summary>
        /// Escaping keeps characters such as '/' or spaces inside the single path segment after
        /// "result/".
        /// </summary>
        public Tuple<Transaction, ErrorMessage> ResultTransaction(string sourceId) => Send("result/" + Uri.EscapeDataString(sourceId));

        public Tuple<Transaction, ErrorMessage> CancelTransaction() => Send("cancel");

        /// <summary>
        /// The enum's name forms the path: ReportType.ZReport posts to "report/ZReport".
        /// </summary>
        public Tuple<Transaction, ErrorMessage> Report(ReportType reportType) => Send("report/" + reportType);

        private Tuple<Transaction, ErrorMessage> Send(string path, Transaction transaction = null)
        {
            try
            {
                using (var web = new WebClient { Encoding = Encoding.UTF8 })
                {
                    web.Headers[HttpRequestHeader.ContentType] = "application/json";
                    try
                    {
                        var answer = web.UploadString(_configuration.Address.TrimEnd('/') + "/" + path,
                            transaction == null ? "{}" : JsonConvert.SerializeObject(transaction, Settings));
                        return Tuple.Create(JsonConvert.DeserializeObject<Transaction>(answer, Settings), (ErrorMessage)null);
                    }
                    catch (WebException ex) when (ex.Response != null)
                    {
                        var answer = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                        // Error bodies are read without Settings. A body that is not JSON makes
                        // this call throw, and the outer catch turns that into a message instead.
                        return Tuple.Create((Transaction)null, JsonConvert.DeserializeObject<ErrorMessage>(answer));
                    }
                }
            }
            catch (Exception ex)
            {
                return Tuple.Create((Transaction)null, new ErrorMessage { Message = ex.Message });
            }
        }
    }
}
