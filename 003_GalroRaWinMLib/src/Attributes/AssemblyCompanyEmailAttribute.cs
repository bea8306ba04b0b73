/*
 * Stores an email string given to this assembly-only attribute and returns it unchanged through
 * the read-only CompanyEmail property.
 */
using System;

namespace GalroRa.WinMLib.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyCompanyEmailAttribute : Attribute
    {
        private string _CompanyEmail;

        public AssemblyCompanyEmailAttribute(string Email)
        {
            this._CompanyEmail = Email;
        }

        public string CompanyEmail
        {
            get
            {
                return _CompanyEmail;
            }
        }
    }
}
