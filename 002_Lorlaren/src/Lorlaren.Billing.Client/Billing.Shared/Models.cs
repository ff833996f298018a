using System.Globalization;

namespace Lorlaren.Billing.Shared.Models
{
    /// <summary>
    /// One entry of a drop-down list: the value it selects and the text it shows.
    /// </summary>
    public record SelectOption<T>(T Value, string Text);
}

namespace Lorlaren.Billing.Shared.Culture
{
    public static class CultureConfig
    {
        /// <summary>
        /// The languages the portal has texts for.
        /// </summary>
        public static ICollection<CultureInfo> AvailableCultures { get; } = new List<CultureInfo> { new("fr"), new("en") };
    }
}

namespace Lorlaren.Common.Utils
{
    public static class DateTimeService
    {
        public static DateTime Now => DateTime.Now;
    }
}
