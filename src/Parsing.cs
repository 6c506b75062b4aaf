using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Opossum2_0_Proto_A
{
    public static class Parsing
    {
        /// <summary>
        /// Parses invariant-culture numbers; null when any of them doesn't parse.
        /// </summary>
        public static IList<decimal> ParseDecimals(string[] values)
        {
            List<decimal> result = new List<decimal>();
            foreach (string value in values)
            {
                if (!decimal.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal number))
                    return null;
                result.Add(number);
            }
            return result;
        }

        public static string Decimals2String(IList<decimal> values)
        {
            return string.Join(",", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
