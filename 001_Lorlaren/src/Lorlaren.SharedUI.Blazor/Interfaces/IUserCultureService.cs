/*
 * Declares the selectable cultures, plus async calls that set one by id or start from an optional
 * default.
 */
#nullable enable
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Lorlaren.SharedUI.Blazor.Interfaces
{
    public interface IUserCultureService
    {
        ICollection<CultureInfo> Cultures { get; }
        Task SetCulture(string cultureId);
        Task InitializeCulture(CultureInfo? defaultCulture);
    }
}
