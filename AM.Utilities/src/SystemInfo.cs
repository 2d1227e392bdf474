/*
 * Reads the machine's registered organization from the registry and derives a country name from
 * the current culture, once, and keeps both in a lazily created single instance. The private
 * constructor sets empty-string defaults first and then overwrites them. Any exception during the
 * reads is logged at verbose level and swallowed, so construction does not fail on a registry or
 * culture error.
 */
namespace AM.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Microsoft.Win32;
    using CSI.Core;

    /// <summary>
	/// Implements System Info as singleton
	/// </summary>
	public class SystemInfo
	{
        #region System Info Constants :

		private class Constants
		{
			internal const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
			internal const string CountryListSubKey = @"Telephony\Country List";

			internal const string RegisteredOrganizationKey = "RegisteredOrganization";
			internal const string DefaultRegisteredOrganizationKey = "";

			internal const string CountryKey = @"Country";
			internal const string DefaultCountryKey = "";
		}

        #endregion System Info Constants :

        #region Member variables :
		
		private string _registeredOrganization;
		private string _country;
		private List<string> _countryList;
		
		private static SystemInfo _instance = null;

        #endregion Member Variables :

        #region Properties :
		
		/// <summary>
		/// Registered Organization name
		/// </summary>
		public string RegisteredOrganization
		{
			get { return _registeredOrganization; }
		}
		
		/// <summary>
		/// Country name
		/// </summary>
		public string Country
		{
			get { return _country; }
		}
		
		/// <summary>
		/// List of all Countries available
		/// </summary>
		public List<string> CountryList
		{
			get { return _countryList; }
		}

        #endregion Properties :
		
        #region Helper Methods :
		
		/// <summary>
		/// Constructor
		/// </summary>
		private SystemInfo()
		{   
			// switches to the local machine by default
			RegistryKey localMachine = Registry.LocalMachine;            

			// set defaults
			_registeredOrganization = Constants.DefaultRegisteredOrganizationKey;
			_country    = Constants.DefaultCountryKey;

			RegistryKey rootKey = null;
			RegistryKey countryListKey = null;

			try
			{
				// OpenSubKey returns null when the key is absent. The GetValue call below then
				// throws, and the catch leaves the empty defaults in place.
				rootKey = localMachine.OpenSubKey(Constants.CurrentVersionKey);

				// get Registered Organization property key
				_registeredOrganization =
					(string)rootKey.GetValue(Constants.RegisteredOrganizationKey,Constants.DefaultRegisteredOrganizationKey);

				// get the list of all countries
				countryListKey = rootKey.OpenSubKey(Constants.CountryListSubKey);
				_countryList = countryListKey?.GetSubKeyNames().Select(code => countryListKey.OpenSubKey(code)?.GetValue("Name") as string).Where(name => name != null).ToList();

                // The country is the English name of the current culture's region.
                RegionInfo regionInfo = new RegionInfo(CultureInfo.CurrentCulture.LCID);
                // RegionInfo is built from the culture's LCID and throws for a neutral culture.
                // This step also comes last, so a failure at any earlier step leaves Country empty
                // as well.
                _country = regionInfo.EnglishName;
			}
			catch (Exception ex)
			{
				// Only the message is logged, at verbose level, and the object is still built with
				// whatever values were set before the failure.
				Log.Verbose(ex.Message);
			}
			finally
			{
				// close all registry keys
				if ( rootKey != null )
				{
					rootKey.Close();
				}

				if ( countryListKey != null )
				{
					countryListKey.Close();
				}
			}
		}

        #endregion Helper Methods :
        
		#region Instance property :
		/// <summary>
		/// Instantiates the SystemInfo singleton object
		/// </summary>
		public static SystemInfo Instance
		{
			get
			{
				// The first call builds the instance and later calls reuse it, so the registry and
				// culture are read once per process and later culture changes are not seen.
				if ( null == _instance )
				{
					_instance = new SystemInfo();
				}

				return _instance;
			}
		}
		#endregion
    }
}
