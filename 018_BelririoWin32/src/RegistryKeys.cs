using System;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace Belririo.Win32 {
	public sealed class RegistryKeys {
		/// <summary>
		/// Private constructor so the class is used only through its static methods.
		/// </summary>
		private RegistryKeys() {
		}
		
		// Get the specified key or create it by recursively creating its parents and finally itself
		public static RegistryKey GetOrCreateKey(string strFullKeyPath) {
			// Read-only by default; callers must ask for a writable key explicitly.
			return GetOrCreateKey(strFullKeyPath, false);
		}

		// Get the specified key or create it by recursively creating its parents and finally itself
		public static RegistryKey GetOrCreateKey(string strFullKeyPath, bool bWritable) {
			// The root is the text before the first backslash and Path is everything after it. For
			// example, "HKEY_CURRENT_USER\Software\A\B" gives BaseKey "HKEY_CURRENT_USER" and Path
			// "Software\A\B". With no backslash, Path is empty.
			Match oMatch = (Regex.Match(strFullKeyPath, "^(?<BaseKey>[^\\\\]*)(\\\\(?<Path>.*))*$"));

			// Upper-casing makes the root name match regardless of case.
			string strRootKey = oMatch.Groups["BaseKey"].Value.ToUpper();
			string strRelKeyPath = oMatch.Groups["Path"].Value;

			if ( strRootKey.Equals("HKEY_CURRENT_USER") ) {
				return GetOrCreateKey(Registry.CurrentUser, strRelKeyPath, bWritable);
			} else if ( strRootKey.Equals("HKEY_LOCAL_MACHINE") ) {
				return GetOrCreateKey(Registry.LocalMachine, strRelKeyPath, bWritable);
			} else if ( strRootKey.Equals("HKEY_CLASSES_ROOT") ) {
				return GetOrCreateKey(Registry.ClassesRoot, strRelKeyPath, bWritable);
			} else if ( strRootKey.Equals("HKEY_USERS") ) {
				return GetOrCreateKey(Registry.Users, strRelKeyPath, bWritable);
			} else if ( strRootKey.Equals("HKEY_PERFORMANCE_DATA") ) {
				return GetOrCreateKey(Registry.PerformanceData, strRelKeyPath, bWritable);
			} else if ( strRootKey.Equals("HKEY_CURRENT_CONFIG") ) {
				return GetOrCreateKey(Registry.CurrentConfig, strRelKeyPath, bWritable);
			} else if ( strRootKey.Equals("HKEY_DYN_DATA") ) {
				return GetOrCreateKey(Registry.DynData, strRelKeyPath, bWritable);
			}

			throw new ArgumentException("Invalid root key (" + strRootKey + ").");
		}
		
		public static RegistryKey GetOrCreateKey(RegistryKey oBaseKey, string strKeyPath) {
			return GetOrCreateKey(oBaseKey, strKeyPath, false);
		}

		// Get the specified key or create it by recursively creating its parents and finally itself
		public static RegistryKey GetOrCreateKey(RegistryKey oBaseKey, string strKeyPath, bool bWritable) {
			RegistryKey oKey, oSubKey = null;
			// If the whole path already exists, it is opened directly with the requested access.
			if( (oKey = oBaseKey.OpenSubKey(strKeyPath, bWritable)) != null ) {
				return oKey;
			}
			string[] astrSubKeyNames = strKeyPath.Split('\\');
			string strPrevSubKeyName = null;
			foreach(string strSubKeyName in astrSubKeyNames) {
				// Each segment is opened read-only as the walk moves down one level at a time.
				if( (oKey = oBaseKey.OpenSubKey(strSubKeyName)) == null ) {
					// On the first segment there is no parent handle yet, so a missing direct
					// child of the root is rejected rather than created.
					if ( oSubKey == null ) {
						throw new ArgumentException("The key as descendant of the root cannot be created (" + strSubKeyName + ").");
					} else {
						// The current parent was opened read-only, so it is reopened writable by
						// name from its own parent before creating the child.
						RegistryKey oTmpKey = oSubKey.OpenSubKey(strPrevSubKeyName, true);
						oKey = oTmpKey.CreateSubKey(strSubKeyName);
						oKey.Close();
						oTmpKey.Close();
						// The new child is reopened read-only so every step of the walk uses the
						// same kind of handle.
						oKey = oBaseKey.OpenSubKey(strSubKeyName);
					}
				}
				// Keeps a handle on the current key's parent, which is needed to reopen a key by
				// name.
				oSubKey = oBaseKey;
				oBaseKey = oKey;
				strPrevSubKeyName = strSubKeyName;
			}

			// The walk holds only read-only handles, so the last key is reopened from its parent
			// with the requested access.
			return oSubKey.OpenSubKey(strPrevSubKeyName, bWritable);
		}

		// Get Application data specified by the application name for the whole machine
		public static RegistryKey GetMachineApplicationUserRoot(string strApplicationName) {
			return GetMachineApplicationUserRoot(strApplicationName, false);
		}

		// Get Application data specified by the application name for the whole machine
		public static RegistryKey GetMachineApplicationUserRoot(string strApplicationName, bool bWritable) {
			return GetOrCreateKey(String.Concat(@"HKEY_LOCAL_MACHINE\SOFTWARE\Belririo\", strApplicationName), bWritable);
		}

		// Get Application data specified by the application name for the current user
		public static RegistryKey GetApplicationUserRoot(string strApplicationName) {
			return GetApplicationUserRoot(strApplicationName, false);
		}

		// Get Application data specified by the application name for the current user
		public static RegistryKey GetApplicationUserRoot(string strApplicationName, bool bWritable) {
			return GetOrCreateKey(String.Concat(@"HKEY_CURRENT_USER\Software\Belririo\", strApplicationName), bWritable);
		}

		// Get Application data specified by the application name for all local machine users
		public static RegistryKey GetApplicationLocalMachineRoot(string strApplicationName) {
			return GetApplicationLocalMachineRoot(strApplicationName, false);
		}

		// Get Application data specified by the application name for all local machine users
		public static RegistryKey GetApplicationLocalMachineRoot(string strApplicationName, bool bWritable) {
			// Registry key names ignore case, so this opens the same key as
			// GetMachineApplicationUserRoot.
			return GetOrCreateKey(String.Concat(@"HKEY_LOCAL_MACHINE\Software\Belririo\", strApplicationName), bWritable);
		}

		// Get the Microsoft Windows HKCU Versions RUN root key
		// Applications in this key is executed when the current user logs on.
		public static RegistryKey GetStartUpKey() {
			return GetStartUpKey(false);
		}
	
		// Get the Microsoft Windows HKCU Versions RUN root key
		// Applications in this key is executed when the current user logs on.
		public static RegistryKey GetStartUpKey(bool bWritable) {
			return GetOrCreateKey(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run", bWritable);
		}

		// Get the service key for a specific service
		public static RegistryKey GetServiceKey(string strServiceName) {
			return GetServiceKey(strServiceName, false);
		}
	
		// Get the service key for a specific service
		public static RegistryKey GetServiceKey(string strServiceName, bool bWritable) {
			return GetOrCreateKey(@"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Services\" + strServiceName, bWritable);
		}
	}
}
