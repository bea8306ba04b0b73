namespace GalroRa.WinMLib.Globalization
{
    /// <summary>
    /// A single method; all translation work is left to the implementer.
    /// </summary>
    public interface ITranslatable
    {
        void TranslateMe(Translator t);
    }
}
