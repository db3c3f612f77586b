// Stand-in for the suite's tsMsiActivationAccessor library, which no registry serves.
// On Windows it finds the suite's install folders; here they come from the environment.

#region Using directives

using System;

#endregion

namespace tsMsiActivationAccessor
{
	/// <summary>
	/// Finds the suite's accounting and shared folders.
	/// </summary>
	public class tsMsiActivationAccessorClass
	{
		/// <summary>
		/// The accounting folder: the environment variable ACCOUNTING_FOLDER.
		/// </summary>
		public static string GetAccountingFolder()
		{
			return Environment.GetEnvironmentVariable( "ACCOUNTING_FOLDER" );
		}

		/// <summary>
		/// The shared folder: the environment variable SHARED_FOLDER.
		/// </summary>
		public static string GetSharedFolder()
		{
			return Environment.GetEnvironmentVariable( "SHARED_FOLDER" );
		}
	}
}
