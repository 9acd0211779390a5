/*
 * Message sent through RxOrderSubject asking for a value to be added to or removed from an order's
 * external data under a key.
 */
using System;
using Plugin.App.Enums;

namespace Plugin.App.Models
{
    internal class OrderExternalData
    {
        public ExternalDataOperation Operation { get; set; }

        public Guid OrderId { get; set; }

        public string Key { get; set; }

        public object ExternalData { get; set; }
    }
}
