/*
 * Assembly-only attribute that holds a version string exactly as passed and reads it back through
 * the get-only Version property.
 */
using System;

namespace GalroRa.WinMLib.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ProductVersionAttribute : Attribute
    {
        private string _Version;

        public ProductVersionAttribute(string Version)
        {
            this._Version = Version;
        }

        public string Version
        {
            get { return _Version; }
        }
    }
}
