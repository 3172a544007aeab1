// Stand-in for the maker's libTMachInfo assembly (machine information, which can't be had):
// only the members that FilterLib calls. Files and the registry are read for real; the hardware
// (BIOS, part number, PnP devices, batteries) comes from an XML snapshot in the shape of WMI,
// whose path the environment variable TMACHINFO_SYSINFO gives.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace libTMachInfo
{
	/// <summary>
	/// Machine information queries.
	/// </summary>
	public class CMachInfo
	{
		/// <summary>
		/// Query results.
		/// </summary>
		public enum ReturnCode
		{
			nSuccess,
			// the file, key, value or entry is not there
			nNullPath,
			// it is there but can't be read
			nFailure
		}
		
		/// <summary>
		/// Single values of the machine.
		/// </summary>
		public enum eGetValue
		{
			nBiosVersion,
			nPartNumber
		}
		
		// short hive names and the long ones that Registry.GetValue takes
		private static readonly Dictionary<string, string> s_dictHives =
			new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase )
			{
				{ "HKLM", "HKEY_LOCAL_MACHINE" },
				{ "HKCU", "HKEY_CURRENT_USER" },
				{ "HKCR", "HKEY_CLASSES_ROOT" },
				{ "HKU", "HKEY_USERS" }
			};
		
		private const string S_BATTERY_SERIAL = "/SysInfoWMI/BatteryStaticData/SerialNumber";
		
		public ReturnCode GetFileSize( ref long nSize, string sPath )
		{
			if ( !File.Exists( sPath ) )
			{
				return ReturnCode.nNullPath;
			}
			nSize = new FileInfo( sPath ).Length;
			return ReturnCode.nSuccess;
		}
		
		public ReturnCode GetFileDateTime( ref DateTime dtFile, string sPath )
		{
			if ( !File.Exists( sPath ) )
			{
				return ReturnCode.nNullPath;
			}
			dtFile = File.GetLastWriteTime( sPath );
			return ReturnCode.nSuccess;
		}
		
		public ReturnCode GetFileVersion( ref string sVersion, string sPath )
		{
			if ( !File.Exists( sPath ) )
			{
				return ReturnCode.nNullPath;
			}
			FileVersionInfo fvi = FileVersionInfo.GetVersionInfo( sPath );
			if ( fvi.FileVersion == null )
			{
				return ReturnCode.nFailure;
			}
			sVersion = String.Format( "{0}.{1}.{2}.{3}",
				fvi.FileMajorPart, fvi.FileMinorPart, fvi.FileBuildPart, fvi.FilePrivatePart );
			return ReturnCode.nSuccess;
		}
		
		public ReturnCode ReadRegistry( ref int nValue, string sKey, string sValueName )
		{
			object oValue = null;
			ReturnCode nRet = ReadRegistry( ref oValue, sKey, sValueName );
			if ( nRet == ReturnCode.nSuccess )
			{
				if ( !( oValue is int ) )
				{
					return ReturnCode.nFailure;
				}
				nValue = (int)oValue;
			}
			return nRet;
		}
		
		public ReturnCode ReadRegistry( ref string sValue, string sKey, string sValueName )
		{
			object oValue = null;
			ReturnCode nRet = ReadRegistry( ref oValue, sKey, sValueName );
			if ( nRet == ReturnCode.nSuccess )
			{
				sValue = oValue as string;
				if ( sValue == null )
				{
					return ReturnCode.nFailure;
				}
			}
			return nRet;
		}
		
		private static ReturnCode ReadRegistry( ref object oValue, string sKey, string sValueName )
		{
			int index = sKey.IndexOf( '\\' );
			string sHive = index < 0 ? sKey : sKey.Remove( index );
			string sLongHive;
			if ( !s_dictHives.TryGetValue( sHive, out sLongHive ) )
			{
				sLongHive = sHive;
			}
			try
			{
				oValue = Registry.GetValue( sLongHive + sKey.Substring( sHive.Length ), sValueName, null );
			}
			catch ( ArgumentException )
			{
				// not a hive name
				return ReturnCode.nFailure;
			}
			return oValue == null ? ReturnCode.nNullPath : ReturnCode.nSuccess;
		}
		
		/// <summary>
		/// Gets the texts of the snapshot's nodes that an XPath query selects.
		/// </summary>
		public ReturnCode GetValues( ref string[] asValues, string sQuery )
		{
			string sFile = Environment.GetEnvironmentVariable( "TMACHINFO_SYSINFO" );
			if ( String.IsNullOrEmpty( sFile ) || !File.Exists( sFile ) )
			{
				return ReturnCode.nNullPath;
			}
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.Load( sFile );
			}
			catch ( XmlException )
			{
				return ReturnCode.nFailure;
			}
			XmlNodeList nodes = doc.SelectNodes( sQuery );
			if ( nodes.Count == 0 )
			{
				return ReturnCode.nNullPath;
			}
			asValues = new string[nodes.Count];
			for ( int i = 0; i < nodes.Count; i++ )
			{
				asValues[i] = nodes[i].InnerText;
			}
			return ReturnCode.nSuccess;
		}
		
		public ReturnCode GetValue( ref string sValue, eGetValue nValue )
		{
			string sQuery = nValue == eGetValue.nBiosVersion
				? "/SysInfoWMI/Win32_BIOS/SMBIOSBIOSVersion"
				: "/SysInfoWMI/Win32_ComputerSystem/SystemSKUNumber";
			return GetValueAt( ref sValue, sQuery, 0 );
		}
		
		public ReturnCode GetBatterySerialNumberACPI( ref string sSerialNum, uint nBattery )
		{
			return GetValueAt( ref sSerialNum, S_BATTERY_SERIAL, nBattery );
		}
		
		public ReturnCode GetBatterySerialNumberWMI( ref string sSerialNum )
		{
			return GetValueAt( ref sSerialNum, S_BATTERY_SERIAL, 0 );
		}
		
		private ReturnCode GetValueAt( ref string sValue, string sQuery, uint nIndex )
		{
			string[] asValues = null;
			ReturnCode nRet = GetValues( ref asValues, sQuery );
			if ( nRet != ReturnCode.nSuccess )
			{
				return nRet;
			}
			if ( nIndex >= asValues.Length )
			{
				return ReturnCode.nNullPath;
			}
			sValue = asValues[nIndex];
			return ReturnCode.nSuccess;
		}
	}
}
