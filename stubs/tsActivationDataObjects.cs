// Stand-in for the suite's tsActivationDataObjects library, which no registry serves.
// It reads the activation XML; where the real one asks the installer database whether an
// app is installed, each app here carries that as its Installed attribute.

#region Using directives

using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

#endregion

namespace tsActivationDataObjects
{
	/// <summary>
	/// The activation data: the accounting apps that are activation aware.
	/// </summary>
	public class Configuration
	{
		public List<AccountingApp> AccountingApps = new List<AccountingApp>();

		/// <summary>
		/// Reads the activation XML; a missing file throws.
		/// </summary>
		/// <param name="strXmlFile">the activation XML file</param>
		public static Configuration DeSerialize( string strXmlFile )
		{
			using( StreamReader reader = new StreamReader( strXmlFile ) )
			{
				return (Configuration)new XmlSerializer( typeof( Configuration ) ).Deserialize( reader );
			}
		}

		/// <summary>
		/// True if the product is actually installed.
		/// </summary>
		public bool IsValidAppToInstall( AccountingApp accountingApp )
		{
			return accountingApp.Installed;
		}
	}

	/// <summary>
	/// One accounting app of the activation data.
	/// </summary>
	public class AccountingApp
	{
		[XmlAttribute] public string FullAppName;
		[XmlAttribute] public string ScreenName;
		[XmlAttribute] public string VersionInfoFile;
		[XmlAttribute] public bool Installed;
	}
}
