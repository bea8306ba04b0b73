/*
 * Pairs a display name with a culture name, and ToString returns only the display name, so a list
 * control shows that while code reads CultureName.
 */
namespace GalroRa.WinMLib.Globalization
{
    /// <summary>
    /// Obsahuje informácie naviazané na jednotlivé jazyky.
    /// </summary>
    public class LanguageInfo
    {
        public string Name;
        public string CultureName;

        public LanguageInfo(string Name, string CultureName)
        {
            this.Name = Name;
            this.CultureName = CultureName;
        }
        public override string ToString()
        {
            return Name;
        }
    }
}
