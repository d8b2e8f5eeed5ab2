using System.Globalization;

namespace ZalraVex.Interface
{
    public static partial class StaticMethods
    {
        /// <summary>An amount with two decimals and no currency sign, e.g. 12.5 gives "12.50".</summary>
        public static string FormatAsAmount(this decimal amount) => amount.ToString("0.00", CultureInfo.InvariantCulture);
    }
}
