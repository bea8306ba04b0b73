/*
 * Holds a release date as plain text on an assembly; the string is stored as given, with no
 * parsing or format check.
 */
using System;

namespace GalroRa.WinMLib.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ProductReleaseDateAttribute : Attribute
    {
        private string _Date;

        public ProductReleaseDateAttribute(string DateAsText) 
        {
            this._Date = DateAsText;
        }

        public string DateAsText
        {
            get
            {
                return _Date;
            }
        }
    }
}
