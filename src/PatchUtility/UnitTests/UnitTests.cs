using System;

using NUnit.Framework;


namespace PatchUtility.UnitTests
{
	[TestFixture]
	public class UnitTests
	{
		private Sage.Services.PatchUtilityInstaller _patchUtilityInstaller = new Sage.Services.PatchUtilityInstaller();
		private String _xmlFile = "AccActivation.xml";
		private String _supportDir = "";
		private String _productSuiteName = "Timberline Office";
		private String _productSuiteVersion = "9.2.0";

		public UnitTests()
		{
			// Assembly.Location is the full path of the test assembly file, not its folder, and
			// the field is never read by the tests shown.
			_supportDir = this.GetType().Assembly.Location;
		}

		[Test]
		public void WriteProductManifestOnInstallTest()
		{
			// A false return means WriteProductManifestInfo caught an exception and logged it; the
			// reason is only in the log file under TEMP.
			Boolean bSuccess = _patchUtilityInstaller.WriteProductManifestInfo( _xmlFile, _productSuiteName, _productSuiteVersion, true );
			if ( bSuccess == false )
			{
				throw new Exception( "WriteProductManifestInfo failed.  Check log file." );
			}
		}

		[Test]
		public void WriteProductManifestOnUnInstallTest()
		{
			// Passing false does not remove anything: WriteProductManifestInfo never reads
			// bIsInstall, so this runs the same path as the install test.
			Boolean bSuccess = _patchUtilityInstaller.WriteProductManifestInfo( _xmlFile, _productSuiteName, _productSuiteVersion, false );
			if ( bSuccess == false )
			{
				throw new Exception( "WriteProductManifestInfo failed.  Check log file." );
			}
		}
	}
}
