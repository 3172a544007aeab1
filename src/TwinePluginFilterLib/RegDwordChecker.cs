using System;
using System.Diagnostics;
using Microsoft.Win32;

using PluginLib;
using PrivotixXmlData;
using libTMachInfo;

namespace FilterLib
{
	/// <summary>
	/// Class that holds variables and methods for registry DWORD dependency
	/// checking.
	/// </summary>
	internal struct RegDwordChecker
	{
		/// <summary>
		/// When false, an nNullPath result becomes an nSuccess exception that the caller counts as
		/// met.
		/// </summary>
		private bool m_bTargetReq;
		// registry value to compare
		private int m_nRegValue;
		// registry key to query
		private string m_sRegKey;
		// value in above registry path to query
		private string m_sRegValueName;
		// dependency operator
		private MachDepends.DependsOp m_opDepends;
		
		/// <summary>
		/// Default constructor.
		/// </summary>
		public
			RegDwordChecker( MachDepends md )
		{
			m_bTargetReq = md.TargetReq;
			// get cross-platform path
			string path = md.GetProperPath();
			
			// get index of last backslash, which is before value name
			int index = path.LastIndexOf( '\\' );
			
			// LastIndexOf gives -1 when there is no backslash, and that is rejected too. The
			// exception ends up counted as not met.
			if ( index < 4 ) // at least "HKLM\\V" should be here
			{
				// problem reading path
				throw new PluginException(
					PluginLib.ReturnCode.nInvalidData,
					"Invalid registry path.");
			}
			
			// Splits at the last backslash: "HKLM\\Software\\Key\\Val" gives key
			// "HKLM\\Software\\Key" and value name "Val".
			m_sRegKey = path.Remove(index);
			m_sRegValueName = path.Substring(index + 1);
			
			// Int32.Parse uses the current culture and throws on non-numeric data or values
			// outside the signed 32-bit range.
			m_nRegValue = Int32.Parse( md.Data );
			m_opDepends = md.Op;
		}
		
		/// <summary>
		/// Gets a registry value by key and value name.
		/// </summary>
		/// <returns>Value of requested registry value.</returns>
		private int GetTarget()
		{
			int nRegValue = 0;
			CMachInfo mi = new CMachInfo();
			
			CMachInfo.ReturnCode nRet;
			
			nRet = mi.ReadRegistry(
				ref nRegValue, m_sRegKey, m_sRegValueName );
			
			// if it's an optional dependency target
			if ( !m_bTargetReq && nRet == CMachInfo.ReturnCode.nNullPath )
			{
				// target not found
				// skips this dependency
				throw new PluginException(
					PluginLib.ReturnCode.nSuccess,
					"Optional target not found.");
			}
			
			if ( nRet != CMachInfo.ReturnCode.nSuccess )
			{
				// unable to retrieve registry value
				throw new PluginException(
					PluginLib.ReturnCode.nDependencyFailure,
					"Unable to retrieve registry value!");
			}
			
			return nRegValue;
		}
		
		/// <summary>
		/// Checks dword values stored in registry.
		/// </summary>
		/// <returns>True if dependency is met, false otherwise.</returns>
		/// <exception cref="PluginException">Thrown if GetTarget fails or DependsOp relation is unrecognized.</exception>
		public bool CheckTarget()
		{
			// All six operators apply. A registry value of 5 against a configured 3 gives 2, which
			// meets gt and geq.
			bool bDependencyMet = true;
			// get registry dword; this can 'except' if value not found in registry
			int nRegValue = GetTarget();

			// subtract values so that sign gives us quick relation
			int nDiff = nRegValue - m_nRegValue;
			
			// check dependency relation
			bDependencyMet = Util.DependencyMetAll( nDiff, m_opDepends );
			
			return bDependencyMet;
		}
		
		private static TraceSource tsTracer = new TraceSource("FilterLib.RegDwordChecker");
	}
}
