// Stand-in for the suite's ProductManifest library, which no registry serves.
// The manifest is the file ProductManifest.xml in the shared folder.

#region Using directives

using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using tsMsiActivationAccessor;

#endregion

namespace ProductManifest
{
	/// <summary>
	/// The product manifest: the suites installed and their products.
	/// </summary>
	public class ProductManifest
	{
		private static XmlSerializer _serializer = new XmlSerializer( typeof( List<Suite> ), new XmlRootAttribute( "ProductManifest" ) );
		private string _strFile;

		public List<Suite> Suites = new List<Suite>();

		/// <summary>
		/// Opens the manifest file in the shared folder.
		/// </summary>
		/// <param name="bCreate">True to start an empty manifest where the file does not exist yet</param>
		public ProductManifest( bool bCreate )
		{
			_strFile = Path.Combine( tsMsiActivationAccessorClass.GetSharedFolder(), "ProductManifest.xml" );
			if( File.Exists( _strFile ) || false == bCreate )
			{
				using( StreamReader reader = new StreamReader( _strFile ) )
				{
					Suites = (List<Suite>)_serializer.Deserialize( reader );
				}
			}
		}

		/// <summary>
		/// The suite of that name and version, or null.
		/// </summary>
		public Suite GetSuite( string name, string version )
		{
			return Suites.Find( suite => suite.Name == name && suite.Version == version );
		}

		/// <summary>
		/// Writes the manifest file back.
		/// </summary>
		public void Save()
		{
			using( StreamWriter writer = new StreamWriter( _strFile ) )
			{
				_serializer.Serialize( writer, Suites );
			}
		}
	}

	/// <summary>
	/// A product suite of a name and a major.minor version.
	/// </summary>
	public class Suite
	{
		[XmlAttribute] public string Name;
		[XmlAttribute] public string Version;

		public List<Product> Products = new List<Product>();

		/// <summary>
		/// The product of that name, or null.
		/// </summary>
		public Product GetProduct( string productName )
		{
			return Products.Find( product => product.ProductName == productName );
		}
	}

	/// <summary>
	/// A product of a suite.
	/// </summary>
	public class Product
	{
		[XmlAttribute] public string ProductName;
		[XmlAttribute] public string ProductDescription;
		[XmlAttribute] public bool Active;
		[XmlAttribute] public string CurrentVersion;
		[XmlAttribute] public string Version;
	}
}
