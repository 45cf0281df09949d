using System;
using System.Globalization;
using System.IO;

namespace FirmwareUpdate
{
    /// <summary>
    /// The texts of the windows in the user's language, from Files\Language.ini: one section a
    /// culture name, such as [en-US].
    /// </summary>
    public class Internationalization
    {
        private const string DefaultLanguage = "en-US";
        private static readonly string languagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Files", "Language.ini");
        private static string language = DefaultLanguage;

        public static Internationalization Instance { get; } = new Internationalization();

        /// <summary>
        /// Chooses the language of the current UI culture, or en-US where Language.ini has no
        /// strings for it.
        /// </summary>
        public void Initialize()
        {
            language = CultureInfo.CurrentUICulture.Name;
            if (INIHelper.Read(language, "Legion.Fw_tool.title", null, languagePath) == null)
            {
                language = DefaultLanguage;
            }
        }

        /// <summary>
        /// The chosen language's string for key, or the key itself where it has none.
        /// </summary>
        public static string FindString(string key)
        {
            return INIHelper.Read(language, key, key, languagePath);
        }
    }
}
