/*
 * Keeps the text passed to this assembly-only attribute and exposes it read-only as CompanyWeb, a
 * name that differs from the constructor parameter.
 */
using System;

namespace GalroRa.WinMLib.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyCompanyWebSiteAttribute : Attribute
    {
        private string _CompanyWebSite;

        public AssemblyCompanyWebSiteAttribute(string Web)
        {
            this._CompanyWebSite = Web;
        }

        public string CompanyWeb
        {
            get
            {
                return _CompanyWebSite;
            }
        }
    }
}
