/*
 * Holds the data shapes exchanged with the card terminal. Transaction serves both as the request
 * that is sent and as the answer that is read back, so most of its fields are filled in only by an
 * answer. Its nullable flags and codes stay null when the terminal leaves them out. ErrorMessage
 * carries the text of a failed call, and NGeniusConfiguration carries where the terminal is
 * reached.
 */
using Clients.NGenius.Enums;

namespace Clients.NGenius.Enums
{
    public enum TransactionType
    {
        Sale = 0,
        Refund = 1,
        Void = 2
    }

    /// <summary>
    /// The terminal's answer to a transaction; the default value means approved.
    /// </summary>
    public enum ResultCode
    {
        Approved = 0,
        Declined = 1
    }

    public enum ReportType
    {
        ZReport = 0
    }
}

namespace Clients.NGenius.Models
{
    public class Transaction
    {
        /// <summary>
        /// Hundredths as whole-number text: the sale flow turns 12.34 into "1234".
        /// </summary>
        public string Amount { get; set; }

        public TransactionType Type { get; set; }

        public bool? Success { get; set; }

        public string Sourceid { get; set; }

        public string RefundApprovalCode { get; set; }

        public string VoidOriginalId { get; set; }

        public string TransactionDate { get; set; }

        public string AuthCode { get; set; }

        public string PanMasked { get; set; }

        public string CardType { get; set; }

        public string ReceiptNo { get; set; }

        public ResultCode? ResultCode { get; set; }

        public string ResultCodeDescription { get; set; }

        public string DisplayText { get; set; }

        public string ParameterType { get; set; }

        public bool? InProgress { get; set; }
    }

    public class ErrorMessage
    {
        public string Message { get; set; }
    }

    public class NGeniusConfiguration
    {
        public string Address { get; set; }

        public bool Debug { get; set; }
    }
}

namespace Clients.NGenius.Exceptions
{
    public class NGeniusPaymentCardException : System.Exception
    {
        public NGeniusPaymentCardException(string message, string displayText) : base(message)
        {
        }
    }
}
