using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace LorriNex.Translations
{
    /// <summary>
    /// Texts of the current UI culture's language, from Translations/{language}.json beside the
    /// program (a JSON object of key to text).
    /// </summary>
    public static class LanguageUtils
    {
        private static readonly ConcurrentDictionary<string, Dictionary<string, string>> Languages =
            new ConcurrentDictionary<string, Dictionary<string, string>>();

        public static string Translated(string key, string fallback)
        {
            var texts = Languages.GetOrAdd(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, language =>
            {
                var file = Path.Combine(AppContext.BaseDirectory, "Translations", language + ".json");
                return File.Exists(file)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                    : new Dictionary<string, string>();
            });
            return texts.TryGetValue(key, out var text) ? text : fallback;
        }
    }
}
