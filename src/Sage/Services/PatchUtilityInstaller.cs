#region Using directives

using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using tsActivationDataObjects;
using tsMsiActivationAccessor;

using ProductManifest;

#endregion

namespace Sage.Services
{
	/// <summary>
	/// PatchUtility installer class.
	/// </summary>
	[RunInstaller(true)]
	public class PatchUtilityInstaller : Installer
	{
		#region Class members

		private string			_strLogFile;
		private Container		components = null;

		// file stream object that will write the log file
		//    we'll open/close the file stream during each operation
		private StreamWriter	_LogFileStream = null;


		#endregion

		#region PatchUtilityInstaller

		/// <summary>
		///		constructor 
		///		Initializes the components and hooks the assembly resolution handler
		/// </summary>
		public PatchUtilityInstaller()
		{	
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// make sure that our AssemblyResolve event is hooked this will allow us to 
			// add any required dynamic assembly resolution to the DLLs required by GAC installs
			AppDomain		currentDomain = AppDomain.CurrentDomain;
			// The handler stays attached to the AppDomain for its lifetime, so every instance adds
			// one more subscription.
			currentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssembly);
		}

		/// <summary>
		/// Class destructor also make sure that our log file has been closed
		/// </summary>
		~PatchUtilityInstaller()
		{
			// Close our Log file if opened
			try
			{
				if (_LogFileStream != null)
					_LogFileStream.Close();
			}
			catch
			{}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Make sure that if we get a late bound Assembly load call that we force the load to be out of
		/// our installation directory.  This should only effect GAC installs
		/// </summary>
		/// <param name="sender">our current application domain</param>
		/// <param name="args">AssemblyResolve event args</param>
		/// <returns>and Assembly object that has been loaded from our install directory</returns>
		private Assembly ResolveAssembly(object sender, ResolveEventArgs args)
		{
			try
			{
				// Get the name of the Assembly we are being asked to resolve
				string	fullName	= args.Name;
				// Split the string so that we can easily extract the pure assemble name
				// AssemblyName, Some public key info
				// Note	the file name and assembly name don't have to match exactly
				string[]	fileName	= fullName.Split(',');
				// Build a   path name that forces a resolution to our local Install directory
				string	localAssembly	= Path.Combine(Path.GetDirectoryName(this.GetType().Assembly.Location), fileName[0]);
					localAssembly = Path.ChangeExtension(localAssembly, ".dll");
					WriteLogString(string.Format("ResolveAssembly path: {0}", localAssembly));
				// Load the assembly out of our install directory
				return Assembly.LoadFrom(localAssembly);
			}
			catch(Exception err)
			{
				// Returning null lets the runtime report the original load failure instead of one
				// from inside this handler.
				WriteLogString(string.Format("Exception thrown in ResolveAssembly: {0}", err.Message));
				//Returning null will cause an exception to be thrown
				return null;
			}
		}

		/// <summary>
		/// InitStreamWriter method
		/// Creates our file stream for writing if it is not already available
		/// </summary>
		private void InitStreamWriter()
		{
			// The writer is closed and nulled after every message, so in practice this opens the
			// file on each log call.
			if (_LogFileStream == null)
			{
				string temp = System.Environment.GetEnvironmentVariable("TEMP");
				
				// If TEMP is unset, Path.Combine throws here and WriteLogString catches it, so log
				// lines then reach only Trace.
				_strLogFile = Path.Combine(temp, "Northwind Product Manifest Writer.log");
				
				if (File.Exists(_strLogFile) == false)
					_LogFileStream = File.CreateText(_strLogFile);
				else
					_LogFileStream = File.AppendText(_strLogFile);
			}
		}

		/// <summary>
		/// WriteLogString method
		/// Writes a string to our log file.
		/// </summary>
		/// <param name="strMessage">the message to be written to our log file</param>
		/// <returns>nothing</returns>
		private void WriteLogString(string strMessage)
		{
			try
			{
				InitStreamWriter();

				// Both outputs share the same timestamp-and-tab format so trace output and the
				// file line up.
				Trace.WriteLine(String.Format("{0}\t{1}", DateTime.Now.ToString() ,strMessage));
				_LogFileStream.WriteLine(String.Format("{0}\t{1}", DateTime.Now.ToString() ,strMessage));
			
			}
			catch(Exception WriteEx)
			{
				Trace.WriteLine(string.Format("PatchUtilityInstaller.WriteLogString exception:\n{0}", WriteEx.Message));
			}
			finally
			{
				// Closing after each write keeps the file unlocked between messages and leaves
				// nothing for the finalizer to close.
				if (_LogFileStream != null)
				{
					_LogFileStream.Flush();
					_LogFileStream.Close();
					_LogFileStream = null;
				}
			}
		}


		/// <summary>
		/// Returns the folder that contains the AccActivation.xml file. IE: Designer\WININST
		/// </summary>
		/// <returns></returns>
		private string GetAccActivationXmlDirectory()
		{
			// Get the accounting folder
			string	accountingFolder = Path.Combine(tsMsiActivationAccessorClass.GetAccountingFolder(), @"WININST");
			
			WriteLogString(string.Format("Install directory: {0}", accountingFolder));

			return accountingFolder ;
		}


		/// <summary>
		/// This function displays the name/value pairs that are passed in via the Customaction Data property.
		/// </summary>
		private void TraceContextParameters()
		{
			try
			{
				WriteLogString("****Context Parameters for PatchUtilityInstaller:");
				// Context is set by the installer framework; called outside an install it can be
				// null, which the catch turns into a log line.
				foreach( DictionaryEntry de in this.Context.Parameters )
				{
					WriteLogString(string.Format("Key: {0} Value: {1}", de.Key, de.Value));
				}
			}
			catch( Exception ex )
			{
				WriteLogString(string.Format("Exception when writing Context Parameters: {0}", ex.Message));
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Write the product manifest upon install or uninstall
		/// </summary>
		/// <param name="strXmlFile">the name of the file that contains the activation data</param>
		/// <param name="strProductSuiteName">the name of the product suite</param>
		/// <param name="bIsInstall">True if this is an install.  false if this is an uninstall</param>
		/// 
		public bool WriteProductManifestInfo( string strXmlFile, string strProductSuiteName, string strProductSuiteVersion, bool bIsInstall )
		{
			// Exceptions never escape this method; callers learn of failure only from the false
			// return.
			bool bSuccess = true;

			try
			{
				WriteLogString(string.Format("Xml file: {0}", strXmlFile));
				// Read in the xml file contains the list of installed apps that are 
				// activation aware.
				Configuration configData = Configuration.DeSerialize(strXmlFile);

				// Open up the product manifest
				ProductManifest.ProductManifest prodManifest = new ProductManifest.ProductManifest( true );

				// convert the full version string to MajorVersionNumber.MinorVersionNumber
				Version versionOfProductSuite = new Version( strProductSuiteVersion );
				// Only major and minor identify the suite, so "9.2.0" is stored as "9.2"; a
				// version string without a dot makes the Version constructor throw.
				string productVersion = string.Format( "{0}.{1}", versionOfProductSuite.Major, versionOfProductSuite.Minor );

				WriteLogString(string.Format("Product Suite Name: {0}", strProductSuiteName));
				WriteLogString(string.Format("Product Suite Version: {0}", productVersion));

				// get the suite from the product manifest
				bool bFoundSuite = true;
				// Suite lookup is by name and the two-part version, so "9.2" and "9.3" are kept as
				// separate suites.
				Suite productSuite = prodManifest.GetSuite( strProductSuiteName, productVersion );
				if( null == productSuite )
				{
					// The product suite could not be found in the product manifest, so create a new one
					bFoundSuite = false;
					productSuite = new Suite();
				}
				else
				{
					WriteLogString(string.Format("Found Suite:\t\t\t {0}\t\t{1}", productSuite.Name, productSuite.Version));
				}

				// Fill in the product suite name and version.
				productSuite.Name = strProductSuiteName;
				// Setting these on a suite that was found rewrites them with the same values; for
				// a new suite they are required before it is added.
				productSuite.Version = productVersion;

				// if this suite is not in the product manifest, add it
				if( false == bFoundSuite )
				{
					WriteLogString(string.Format("Adding Suite:\t\t\t {0}\t\t{1}", productSuite.Name, productSuite.Version));
					prodManifest.Suites.Add( productSuite );
				}

				foreach( AccountingApp accountingApp in configData.AccountingApps)
				{
					// if this is a valid AA for the config (i.e the product is actually installed) create an entry in the product manifest
					if( configData.IsValidAppToInstall(accountingApp) == true)
					{
						WriteLogString(string.Format("App Installed:\t\t\t{0}", accountingApp.FullAppName));

						// first, check the Accounting folder for the version info file.  If missing,
						// then check the shared folder.  If found in either place, the file was found.
						bool bFoundValidFile = false;
						// The accounting folder is searched first and the shared folder only when
						// the file is missing, so a copy in the accounting folder wins.
						string strFilePath = Path.Combine(tsMsiActivationAccessorClass.GetAccountingFolder(), accountingApp.VersionInfoFile);

						WriteLogString(string.Format("Searching for file: {0}", strFilePath));

						if( true == File.Exists( strFilePath ) )
						{
							WriteLogString(string.Format("Found file: {0}", strFilePath));
							bFoundValidFile = true;
						}
						else
						{
							WriteLogString(string.Format("File NOT found: {0}", strFilePath));
							strFilePath = Path.Combine(tsMsiActivationAccessorClass.GetSharedFolder(), accountingApp.VersionInfoFile);
							WriteLogString(string.Format("Searching for file: {0}", strFilePath));

							if( true == File.Exists( strFilePath ) )
							{
								WriteLogString(string.Format("Found file: {0}", strFilePath));
								bFoundValidFile = true;
							}
							else
							{
								WriteLogString(string.Format("File NOT found: {0}", strFilePath));
							}
						}

						// get the product from the product suite
						bool bFoundProduct = true;
						// Products are matched by ScreenName, so two apps sharing a ScreenName
						// update the same entry.
						Product product = productSuite.GetProduct( accountingApp.ScreenName );
						if( null == product )
						{
							// The product could not be found in the product suite, so create a new one
							bFoundProduct = false;
							product = new Product();
						}
						else
						{
							WriteLogString(string.Format("Found Product:\t\t\t {0}", accountingApp.ScreenName));
						}

						// Fill in the product name and description.
						product.ProductName = accountingApp.ScreenName;
						product.ProductDescription = accountingApp.FullAppName;
						// Active is reset on every run; a product whose version file is missing, or
						// any product on uninstall, is marked inactive rather than removed.
						product.Active = false;

						// the accounting app was installed with the supplied version, and it is activation aware,
						// update the product manifest
						if( true == bFoundValidFile && true == bIsInstall )
						{
							// A newly created product is added to the suite only in this branch,
							// so a new product without a version file is never written.
							product.Active = true;

							// get the product version from the version info
							FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(strFilePath);

							// major, minor, build, revision
							product.CurrentVersion = string.Format( "{0}.{1}.{2}.{3}", 
								fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart, fileVersionInfo.FileBuildPart, fileVersionInfo.FilePrivatePart );

							// Store the version that we are installing, even if it's not the real version.  At install time, the real version
							// will not be known.
							product.Version = string.Format( "{0}.{1}.{2}", versionOfProductSuite.Major, versionOfProductSuite.Minor, Math.Max( versionOfProductSuite.Build, 0 ) );
							// FileVersion is logged as the raw string while CurrentVersion is
							// built from the four numeric parts, and the two can differ.
							WriteLogString(string.Format("File: {0}\t\t\tVersion Info: {1}", strFilePath, fileVersionInfo.FileVersion));

							if( false == bFoundProduct )
							{
								// This product didn't previously exist, so add it to the suite
								WriteLogString(string.Format("Adding product to suite:\t\t\t {0}", product.ProductName));
								// Found products are already in the suite, and the changes made
								// above reach the manifest through that same object.
								productSuite.Products.Add( product );
							}
						}

					}
					else
					{
						WriteLogString(string.Format("App NOT Installed:\t\t\t{0}", accountingApp.FullAppName));
					}
				}

				WriteLogString("Saving product manifest");
				// Nothing is saved if anything above throws, so the manifest is either fully
				// updated or left unchanged by this call.
				prodManifest.Save();
			}
			catch( Exception ex )
			{
				WriteLogString(string.Format("Exception thrown in WriteProductManifestInfo: {0}", ex.Message));
				bSuccess = false;
			}

			return bSuccess;
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}


		#endregion

		#region Overrides

		/// <summary>
		/// Called upon Installation of our customaction.  Serves as entry point for installation action
		/// </summary>
		/// <param name="savedState">customactiondata set from our MSI</param>
		public override void Commit(IDictionary savedState)
		{
			try
			{
				TraceContextParameters();

				string xmlPath = string.Empty;

				// Get the accounting folder
				xmlPath = Path.Combine(GetAccActivationXmlDirectory(), "AccActivation.xml");

				// A missing productSuiteName or productVersion makes WriteProductManifestInfo fail
				// and log inside its own catch, without reaching the catch here.
				string productSuiteName = this.Context.Parameters["productSuiteName"];
				string productVersion = this.Context.Parameters["productVersion"];
				// Convert.ToBoolean of a null string gives false, but any text other than "true"
				// or "false" throws FormatException, which is only logged.
				bool bIsActivationAware = Convert.ToBoolean(this.Context.Parameters["SetActive"]);

				WriteProductManifestInfo( xmlPath, productSuiteName, productVersion, bIsActivationAware );
			}
			catch( Exception ex )
			{
				WriteLogString(string.Format("Exception thrown in Commit: {0}", ex.Message));
			}
			finally
			{
				// base.Commit always runs, so a failed manifest write never stops the install.
				base.Commit(savedState);
			}
		}
	
		/// <summary>
		/// Called upon Uninstall of our product.  serves as entry point for Uninstall action
		/// </summary>
		/// <param name="savedState">customactiondata set from the MSI</param>

		public override void Uninstall(IDictionary savedState)
		{
			try
			{
				TraceContextParameters();

				string xmlPath = string.Empty;
				// Get the accounting folder
				xmlPath = Path.Combine(GetAccActivationXmlDirectory(), "AccActivation.xml");

				string productSuiteName = this.Context.Parameters["productSuiteName"];
				string productVersion = this.Context.Parameters["productVersion"];
				bool bIsActivationAware = Convert.ToBoolean(this.Context.Parameters["SetActive"]);

				WriteProductManifestInfo( xmlPath, productSuiteName, productVersion, false );
			}
			catch( Exception ex )
			{
				WriteLogString(string.Format("Exception thrown in Uninstall: {0}", ex.Message));
			}
			finally
			{
				// The base uninstall runs even when the manifest update fails, so removal is never
				// blocked by it.
				base.Uninstall(savedState);
			}
		}

		#endregion
	}
}
