/*
 * Formats a decimal with the standard "C" currency format of the given culture, so 12.5 in en-US
 * gives "$12.50".
 */
using System.Globalization;

namespace Plugin.App.Extensions
{
    public static class DecimalExtension
    {
        public static string ToStringWithCurrencySymbol(this decimal value, CultureInfo cultureInfo)
        {
            return value.ToString("C", cultureInfo);
        }
    }
}
