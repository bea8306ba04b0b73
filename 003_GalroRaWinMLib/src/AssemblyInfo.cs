using System;
using System.Reflection;
using System.Windows.Forms;
using System.IO;

namespace GalroRa.WinMLib
{
	public class AssemblyInfo
	{
		/// <summary>
		/// Atributy Assamblov ktore sa nepoužívajú boli vyhodené.
		/// http://msdn.microsoft.com/en-us/library/z0w1kczw%28v=vs.80%29.aspx
		/// </summary>
		#region Atributes
		private Assembly _Assembly;
		#endregion//Atributes

		/// <summary>
		/// Kostruktor.
		/// </summary>
		public AssemblyInfo(Assembly a)
		{
			_Assembly = a;
		}

		#region Properties
		public string ProductVersion
		{
			get
			{
				object[] attributes = _Assembly.GetCustomAttributes(typeof(GalroRa.WinMLib.Attributes.ProductVersionAttribute), false);
				if (attributes.Length == 0) { return "1.01"; };
				return ((GalroRa.WinMLib.Attributes.ProductVersionAttribute)attributes[0]).Version;
			}
		}
		public string FileVersion
		{
			get
			{
				object[] attributes = _Assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
				if (attributes.Length == 0) { return ""; }
				return ((AssemblyFileVersionAttribute)attributes[0]).Version;
			}
		}
		public string AssemblyVersion
		{
			get
			{
				return _Assembly.GetName().Version.ToString();
			}
		}
		public string ProductName
		{
			get
			{
				object[] attributes = _Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
				if (attributes.Length == 0) { return ""; }
				return ((AssemblyProductAttribute)attributes[0]).Product;
			}
		}
		public string ProductReleaseDate
		{
			get
			{
				object[] attributes = _Assembly.GetCustomAttributes(typeof(GalroRa.WinMLib.Attributes.ProductReleaseDateAttribute), false);
				if (attributes.Length == 0) { return ""; }
				return ((GalroRa.WinMLib.Attributes.ProductReleaseDateAttribute)attributes[0]).DateAsText;
			}
		}
		public string Title
		{
			get
			{
				object[] attributes = _Assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
				if (attributes.Length != 0)
				{
					AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
					if (titleAttribute.Title != "")
					{
						return titleAttribute.Title;
					}
				}
				return Path.GetFileNameWithoutExtension(_Assembly.CodeBase);
			}
		}
		public string Description
		{
			get
			{
				object[] attributes = _Assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
				if (attributes.Length == 0) { return ""; }
				return ((AssemblyDescriptionAttribute)attributes[0]).Description;
			}
		}
		public string Copyright
		{
			get
			{
				object[] attributes = _Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
				if (attributes.Length == 0) { return ""; }
				return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
			}
		}
		public string CompanyName
		{
			get
			{
				object[] attributes = _Assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
				if (attributes.Length == 0) { return ""; }
				return ((AssemblyCompanyAttribute)attributes[0]).Company;
			}
		}
		public string WorkDirectory
		{
			get
			{
				return System.IO.Path.GetDirectoryName(Application.ExecutablePath);
			}
		}
		public string CompanyWebSite
		{
			get
			{
				object[] attributes = _Assembly.GetCustomAttributes(typeof(GalroRa.WinMLib.Attributes.AssemblyCompanyWebSiteAttribute), false);
				if (attributes.Length == 0) { return ""; }
				return ((GalroRa.WinMLib.Attributes.AssemblyCompanyWebSiteAttribute)attributes[0]).CompanyWeb;
			}
		}
		public string CompanyEmail
		{
			get
			{
				object[] attributes = _Assembly.GetCustomAttributes(typeof(GalroRa.WinMLib.Attributes.AssemblyCompanyEmailAttribute), false);
				if (attributes.Length == 0) { return ""; }
				return ((GalroRa.WinMLib.Attributes.AssemblyCompanyEmailAttribute)attributes[0]).CompanyEmail;
			}
		}
		#endregion//Properties
	}
}
