/*
 * Builds a source id for a terminal transaction by joining the current UTC time, to the second as
 * yyyyMMddHHmmss, with the number of the first cafe session, or with "0" when there is none.
 */
using System;
using System.Linq;
using Resto.Front.Api;

namespace Plugin.App.Extensions
{
    internal static class OperationServiceExtension
    {
        public static string GetSourceId(this IOperationService operationService)
        {
            var timestamp = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
            // Only the first session returned is used; an empty list falls through to the "0"
            // suffix.
            var cafeSession = operationService.GetCafeSessions().FirstOrDefault();

            if (cafeSession != null)
            {
                return timestamp + cafeSession.Number.ToString();
            }

            return timestamp + "0";
        }
    }
}
