/*
 * Tests for the installer's product manifest writer. Each test runs against a fresh temporary
 * folder tree that SetUp builds and TearDown deletes, with the accounting, shared and TEMP folders
 * pointed there through environment variables. The tests then read the saved manifest back through
 * ReadSuite to check which products were recorded and whether they are active. Because the
 * installer builds its log path from TEMP, its log also lands in that folder, where the failure
 * test reads it.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Reflection;

using NUnit.Framework;

using ProductManifest;


namespace PatchUtility.UnitTests
{
	[TestFixture]
	public class UnitTests
	{
		/// <summary>
		/// One installer serves every test in the fixture. It closes its log writer after each
		/// message, so no file handle stays open when TearDown deletes the folder.
		/// </summary>
		private Sage.Services.PatchUtilityInstaller _patchUtilityInstaller = new Sage.Services.PatchUtilityInstaller();
		private String _xmlFile = "AccActivation.xml";
		private String _supportDir = "";
		private String _productSuiteName = "Timberline Office";
		private String _productSuiteVersion = "9.2.0";
		private String _tempDir;
		private String _sharedDir;
		private String _fileVersion;

		public UnitTests()
		{
			// The activation XML is copied from the test assembly's own folder.
			_supportDir = Path.GetDirectoryName( this.GetType().Assembly.Location );
		}

		/// <summary>
		/// Points the accounting, shared and TEMP folders into a fresh temporary folder, with the
		/// activation XML in WININST and the version-info files: AP's in the accounting folder,
		/// GL's only in the shared folder, and one for PR, which is not installed.
		/// </summary>
		[SetUp]
		public void SetUp()
		{
			// A new GUID-named folder per test keeps manifests and logs from leaking between
			// tests.
			_tempDir = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() );
			string strAccountingDir = Path.Combine( _tempDir, "Accounting" );
			_sharedDir = Path.Combine( _tempDir, "Shared" );
			Directory.CreateDirectory( Path.Combine( strAccountingDir, "WININST" ) );
			Directory.CreateDirectory( _sharedDir );
			Environment.SetEnvironmentVariable( "ACCOUNTING_FOLDER", strAccountingDir );
			Environment.SetEnvironmentVariable( "SHARED_FOLDER", _sharedDir );
			Environment.SetEnvironmentVariable( "TEMP", _tempDir );

			// a built assembly serves as the version-info file
			Assembly versionInfoAssembly = typeof( Assert ).Assembly;
			// The installer formats CurrentVersion from the four FileVersionInfo parts, so this
			// comparison holds when the attribute is a four-part numeric version.
			_fileVersion = versionInfoAssembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;
			File.Copy( versionInfoAssembly.Location, Path.Combine( strAccountingDir, "AP.dll" ) );
			File.Copy( versionInfoAssembly.Location, Path.Combine( _sharedDir, "GL.dll" ) );
			File.Copy( versionInfoAssembly.Location, Path.Combine( strAccountingDir, "PR.dll" ) );
			File.Copy( Path.Combine( _supportDir, _xmlFile ), Path.Combine( strAccountingDir, "WININST", _xmlFile ) );
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete( _tempDir, true );
		}

		/// <summary>
		/// The suite as the product manifest file holds it
		/// </summary>
		private Suite ReadSuite()
		{
			// The suite is looked up as "9.2" because the writer shortens the suite version to
			// Major.Minor before storing it.
			return new ProductManifest.ProductManifest( false ).GetSuite( _productSuiteName, "9.2" );
		}

		[Test]
		public void WriteProductManifestOnInstallTest()
		{
			Boolean bSuccess = _patchUtilityInstaller.WriteProductManifestInfo( _xmlFile, _productSuiteName, _productSuiteVersion, true );
			if ( bSuccess == false )
			{
				throw new Exception( "WriteProductManifestInfo failed.  Check log file." );
			}

			Suite suite = ReadSuite();
			// GL is only present in the shared folder, so its appearance shows the shared-folder
			// fallback was taken.
			Assert.That( suite.Products.ConvertAll( product => product.ProductName ), Is.EqualTo( new[] { "AP", "GL" } ) );
			foreach( Product product in suite.Products )
			{
				Assert.That( product.Active, Is.True );
				Assert.That( product.CurrentVersion, Is.EqualTo( _fileVersion ) );
				// Version is built as Major.Minor.Max(Build, 0). For "9.2.0" that gives 9, 2 and
				// 0.
				Assert.That( product.Version, Is.EqualTo( "9.2.0" ) );
			}
		}

		[Test]
		public void WriteProductManifestOnUnInstallTest()
		{
			// Installing first creates the products. On uninstall, existing products are kept but
			// set inactive, and missing ones are never added.
			_patchUtilityInstaller.WriteProductManifestInfo( _xmlFile, _productSuiteName, _productSuiteVersion, true );

			// the version-info files are still in place when the uninstall action runs
			Boolean bSuccess = _patchUtilityInstaller.WriteProductManifestInfo( _xmlFile, _productSuiteName, _productSuiteVersion, false );
			if ( bSuccess == false )
			{
				throw new Exception( "WriteProductManifestInfo failed.  Check log file." );
			}

			// the second run finds the suite and its products again and marks them inactive
			Assert.That( new ProductManifest.ProductManifest( false ).Suites.Count, Is.EqualTo( 1 ) );
			Suite suite = ReadSuite();
			// Both products from the install survive the uninstall, only marked inactive.
			Assert.That( suite.Products.Count, Is.EqualTo( 2 ) );
			Assert.That( suite.GetProduct( "AP" ).Active, Is.False );
			Assert.That( suite.GetProduct( "GL" ).Active, Is.False );
		}

		/// <summary>
		/// Both cases throw before Save is called. A missing XML file fails at deserialisation, and
		/// "9" is rejected by the Version constructor, which needs at least a major and minor part.
		/// </summary>
		[TestCase( "Missing.xml", "9.2.0", "Missing.xml" )]
		[TestCase( "AccActivation.xml", "9", "Version" )]
		public void WriteProductManifestFailsTest( String strXmlFile, String strVersion, String strReason )
		{
			_patchUtilityInstaller.WriteProductManifestInfo( _xmlFile, _productSuiteName, _productSuiteVersion, true );
			String strManifestFile = Path.Combine( _sharedDir, "ProductManifest.xml" );
			String strManifest = File.ReadAllText( strManifestFile );

			Assert.That( _patchUtilityInstaller.WriteProductManifestInfo( strXmlFile, _productSuiteName, strVersion, true ), Is.False );
			// The manifest saved by the earlier successful run must be left byte-for-byte
			// unchanged.
			Assert.That( File.ReadAllText( strManifestFile ), Is.EqualTo( strManifest ) );
			Assert.That( File.ReadAllText( Path.Combine( _tempDir, "Northwind Product Manifest Writer.log" ) ),
				Does.Contain( "Exception thrown in WriteProductManifestInfo: " ).And.Contain( strReason ) );
		}

		[TestCase( true )]
		[TestCase( false )]
		public void CommitAndUninstallTest( Boolean bIsInstall )
		{
			// Commit and Uninstall take their suite name, version and SetActive flag from
			// Context.Parameters. They read the XML from WININST under the accounting folder.
			Sage.Services.PatchUtilityInstaller installer = new Sage.Services.PatchUtilityInstaller();
			installer.Context = new InstallContext();
			installer.Context.Parameters["productSuiteName"] = _productSuiteName;
			installer.Context.Parameters["productVersion"] = _productSuiteVersion;
			installer.Context.Parameters["SetActive"] = "true";
			Hashtable state = new Hashtable();
			// Install runs first so the same state dictionary is passed on to the base Commit and
			// Uninstall.
			installer.Install( state );
			installer.Commit( state );
			if( false == bIsInstall )
			{
				// Uninstall always passes false for the install flag, whatever SetActive says.
				installer.Uninstall( state );
			}

			Assert.That( ReadSuite().Products.ConvertAll( product => product.Active ), Is.EqualTo( new[] { bIsInstall, bIsInstall } ) );
		}
	}
}
