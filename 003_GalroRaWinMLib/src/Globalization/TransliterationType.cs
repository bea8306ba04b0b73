/*
 * Selects one of two transliteration schemes, Gost or ISO.
 */
namespace GalroRa.WinMLib.Globalization
{
    public enum TransliterationType
    {
        Gost,
        ISO
    }
}
