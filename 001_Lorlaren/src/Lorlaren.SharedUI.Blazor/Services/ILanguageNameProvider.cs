using System.Threading.Tasks;

namespace Lorlaren.SharedUI.Blazor.Services
{
    /// <summary>
    /// Gives the display name of a language from its two-letter code.
    /// </summary>
    public interface ILanguageNameProvider
    {
        Task<string> GetName(string languageName);
    }
}
