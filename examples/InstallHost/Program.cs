// Example host: plays the installer host's part (on Windows, the Windows Installer), which is
// not on this machine. It hands the custom action its parameters and calls it as a host does.

#region Using directives

using System;
using System.Collections;
using System.Configuration.Install;

using Sage.Services;

#endregion

namespace InstallHost
{
	/// <summary>
	/// Runs PatchUtilityInstaller's install action or, with /u, its uninstall action.
	/// </summary>
	class Program
	{
		/// <summary>
		/// Each /name=value argument goes into the installer's Context.Parameters.
		/// </summary>
		/// <param name="args">/productSuiteName=... /productVersion=... /SetActive=... [/u]</param>
		static void Main( string[] args )
		{
			PatchUtilityInstaller installer = new PatchUtilityInstaller();
			installer.Context = new InstallContext();

			foreach( string strArg in args )
			{
				string[] nameValue = strArg.TrimStart( '/', '-' ).Split( new char[] { '=' }, 2 );
				installer.Context.Parameters[ nameValue[0] ] = nameValue.Length > 1 ? nameValue[1] : string.Empty;
			}

			Hashtable state = new Hashtable();
			if( installer.Context.Parameters.ContainsKey( "u" ) )
			{
				installer.Uninstall( state );
			}
			else
			{
				installer.Install( state );
				installer.Commit( state );
			}
		}
	}
}
