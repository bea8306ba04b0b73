/*
 * Looks up resource strings and formats dates for one current culture, and keeps a list of
 * subscribed ITranslatable objects. Setting CultureInfo stores the new culture and then calls
 * TranslateMe on each subscriber in the order it was added, so each can re-read its texts through
 * Translate. A subject must be registered with AddTranslationSubject before the culture change it
 * should react to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace GalroRa.WinMLib.Globalization
{
    public class Translator
    {
        private CultureInfo _CultureInfo;
        private ResourceManager _ResourceManager;
        private List<ITranslatable> _TranslatableObjects;

        public Translator(CultureInfo ci, ResourceManager rm)
        {
            _CultureInfo = ci;
            // A null culture falls back to en-us. A null ResourceManager is accepted here, but
            // Translate(string) then throws.
            if (_CultureInfo == null)
            {
                _CultureInfo = new CultureInfo("en-us");
            }
            _ResourceManager = rm;
            _TranslatableObjects = new List<ITranslatable>();
        }

        public string Translate(string ResourceName)
        {
            // The constructor and the setter both keep the culture non-null, so this check can
            // only trip on a null ResourceManager.
            if (_ResourceManager == null || _CultureInfo == null)
            {
                throw new InvalidOperationException("Translator object is not initialized");
            }
            if (ResourceName == null)
            {
                throw new ArgumentException("ResourceName argument is Null.");
            }
            if (ResourceName.Length <= 0)
            {
                throw new ArgumentException("ResourceName argument is empty.");
            }

            string TransString = "";
            // Any exception from the lookup yields an empty string. A name that is simply not
            // found can still come back as null from GetString.
            try
            {
                TransString = _ResourceManager.GetString(ResourceName, _CultureInfo);
            }
            catch
            {
                // Nevyšetrujem, nemam ho tu nodal ani platny...
                return "";
            }
            return TransString;
        }
        public string Translate(DateTime Date, string Format)
        {
            if (_CultureInfo == null)
            {
                throw new InvalidOperationException("Translator object is not initialized");
            }
            return Date.ToString(Format, _CultureInfo);
        }
        /// <summary>
        /// Culture informations as country code and language.
        /// </summary>
        public CultureInfo CultureInfo
        {
            get
            {
                return _CultureInfo;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentException("Assigning Null value to CultureInfo property is not allowed.");
                }
                _CultureInfo = value;
                // Subscribers run synchronously after the new culture is stored, so a Translate
                // call made inside TranslateMe already sees it.
                foreach (ITranslatable t in _TranslatableObjects)
                {
                    t.TranslateMe(this);
                }
            }
        }
        public void AddTranslationSubject(ITranslatable Subject)
        {
            if (Subject == null)
            {
                throw new ArgumentException("Subject cannot be Null value");
            }
            // Duplicates are not checked, so a subject added twice is translated twice.
            // List.Remove deletes only the first occurrence.
            _TranslatableObjects.Add(Subject);
        }
        public void RemoveTranslationSubject(ITranslatable Subject)
        {
            if (Subject == null)
            {
                throw new ArgumentException("Subject cannot be Null value");
            }
            _TranslatableObjects.Remove(Subject);
        }
    }
}
