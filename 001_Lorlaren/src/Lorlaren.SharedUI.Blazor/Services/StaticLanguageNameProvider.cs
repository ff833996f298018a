/*
 * Gives a language's display name from a fixed table covering en and fr. A culture is first
 * reduced to its two-letter code. Lookup is case-sensitive, and unknown codes come back unchanged:
 * "de" returns "de" and "EN" returns "EN".
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Lorlaren.SharedUI.Blazor.Services
{
    internal class StaticLanguageNameProvider : ILanguageNameProvider
    {
        static Dictionary<string, string> LanguageNames = new()
        {
            {"en", "English" },
            {"fr", "Français" }
        };

        public Task<string> GetName(CultureInfo culture) => GetName(culture.TwoLetterISOLanguageName);
        public Task<string> GetName(string languageName)
        {
            if (!LanguageNames.TryGetValue(languageName, out var name))
                name = languageName;
            return Task.FromResult(name);
        }
    }
}
