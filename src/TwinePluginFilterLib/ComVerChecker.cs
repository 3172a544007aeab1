using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using PluginLib;
using PrivotixXmlData;
using libTMachInfo;

namespace FilterLib
{
	/// <summary>
	/// Class that holds variables and methods for COM object version checking.
	/// </summary>
	public struct ComVerChecker
	{
		/// <summary>
		/// When false, a missing CLSID becomes an nSuccess exception, and the caller counts that as
		/// met.
		/// </summary>
		private bool m_bTargetReq;
		// file version to compare
		private string m_sFileVersion;
		// GUID of a COM object to check
		private string m_sComObjectGuid;
		// dependency operator
		private MachDepends.DependsOp m_opDepends;
		
		/// <summary>
		/// Default constructor.
		/// </summary>
		public
			ComVerChecker( MachDepends md )
		{
			m_bTargetReq = md.TargetReq;
			// The path field holds the CLSID, inserted as is between "CLSID\\" and the server
			// subkey.
			m_sComObjectGuid = md.GetProperPath();
			m_sFileVersion = md.Data;
			m_opDepends = md.Op;
		}
		
		/// <summary>
		/// Gets the version of the file that implements the COM object.
		/// </summary>
		/// <returns>String like "6.0.4.1"</returns>
		public string GetTarget()
		{
			string sFileVersion = null;
			
			// HKCR keys to search
			string[] subkeys = { "\\InProcServer32", "\\LocalServer32"};
			// InProcServer32 is tried before LocalServer32, and the first key with a default value
			// wins.
			object value = null;
			string regkey;
			
			// search for COM object GUID in HKCR
			foreach( string subkey in subkeys )
			{
				// token is base path
				regkey = "HKEY_CLASSES_ROOT\\CLSID\\" + m_sComObjectGuid + subkey;
				// get the file that contains the COM proxy
				value = Registry.GetValue( regkey , "" , null );
				// Registry.GetValue yields null when the key is absent, so null moves on to the
				// next subkey.
				if (value != null)
				{
					// found guid
					break;
				}
			}
			
			// if it's an optional dependency target
			if ( !m_bTargetReq && value == null )
			{
				// value not found
				// skips dependendency
				throw new PluginException(
					PluginLib.ReturnCode.nSuccess,
					"Optional target not found.");
			}
			
			// if there is no value (and literally a null)
			if( value == null )
			{
				// unable to locate COM object
				throw new PluginException(
					PluginLib.ReturnCode.nDependencyFailure,
					"Unable to locate COM object!");
			}
			else
			{
				// else, value has a non-zero length string
				String completeFilename = (String) value;
				// The default value is used as the server file path. Its version must parse as
				// System.Version in CompareVer, or the check fails.
				CMachInfo info = new CMachInfo();
				if ( info.GetFileVersion( ref sFileVersion , completeFilename ) != CMachInfo.ReturnCode.nSuccess )
				{
					// unable to retrieve file version
					throw new PluginException(
						PluginLib.ReturnCode.nDependencyFailure,
						"Unable to retrieve file version!");
				}
				return sFileVersion;
			}
		}
		
		/// <summary>
		/// Checks version for dependency.
		/// </summary>
		/// <returns>True if dependency is met, false otherwise.</returns>
		/// <exception cref="PluginException">Thrown if dependency failed for any reason.</exception>
		public bool CheckTarget()
		{
			// CompareVer compares parts numerically, so "6.0.10" is later than "6.0.9".
			bool bDependencyMet = true;
			
			// get file version of COM object
			string sFileVersion = GetTarget();
			
			// compare versions
			int nRelation = Util.CompareVer( sFileVersion, m_sFileVersion );
			
			// check version for dependency
			bDependencyMet = Util.DependencyMetAll( nRelation, m_opDepends );
			
			return bDependencyMet;
		}
		
		private static TraceSource tsTracer = new TraceSource("FilterLib.ComVerChecker");
	}
}
