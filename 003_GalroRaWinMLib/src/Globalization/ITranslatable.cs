using System.Resources;

namespace GalroRa.WinMLib.Globalization
{
    /// <summary>
    /// Toto rozhranie komunikuje s Translatorom, aby dal vediet ze je prelozitelny.
    /// A single method; all translation work is left to the implementer.
    /// </summary>
    public interface ITranslatable
    {
        /// <summary>
        /// Called by Translator whenever its culture changes so the object can reload its text.
        /// </summary>
        void TranslateMe(Translator t);
    }
}
