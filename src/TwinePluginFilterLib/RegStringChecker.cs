using System;
using System.Diagnostics;
using Microsoft.Win32;

using PluginLib;
using PrivotixXmlData;
using libTMachInfo;

namespace FilterLib
{
	/// <summary>
	/// Class that holds variables and methods for registry string value
	/// dependency checking.
	/// </summary>
	internal struct RegStringChecker
	{
		/// <summary>
		/// When false, an nNullPath result becomes an nSuccess exception that the caller counts as
		/// met.
		/// </summary>
		private bool m_bTargetReq;
		// registry value to compare
		private string m_sRegValue;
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
			RegStringChecker( MachDepends md )
		{
			m_bTargetReq = md.TargetReq;
			// get cross-platform path
			string path = md.GetProperPath();
			
			// get index of last backslash, which is before value name
			int index = path.LastIndexOf( '\\' );
			
			// LastIndexOf gives -1 when there is no backslash, and that is rejected too.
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
			
			// The configured string is compared exactly as given, with no environment expansion.
			m_sRegValue = md.Data;
			m_opDepends = md.Op;
		}
		
		/// <summary>
		/// Gets a registry value by key and value name.
		/// </summary>
		/// <returns>Value of requested registry value as a string.</returns>
		private string GetTarget()
		{
			string sRegValue = null;
			CMachInfo mi = new CMachInfo();
			
			CMachInfo.ReturnCode nRet;
			
			nRet = mi.ReadRegistry(
				ref sRegValue, m_sRegKey, m_sRegValueName );
			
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
			
			return sRegValue;
		}
		
		/// <summary>
		/// Checks string values stored in registry.
		/// </summary>
		/// <returns>True if dependency is met, false otherwise.</returns>
		/// <exception cref="PluginException">Thrown if GetTarget fails.</exception>
		public bool CheckTarget()
		{
			// The comparison is ordinal and case-sensitive: "abc" sorts after "ABD" because
			// lower-case letters have higher codes.
			bool bDependencyMet = true;
			
			string sRegValue = GetTarget();

			// negative value indicates that the xml string is lexicographically greater than returned from registry
			int nRelation = String.CompareOrdinal( sRegValue, m_sRegValue );
			
			// check variances
			bDependencyMet = Util.DependencyMetAll( nRelation, m_opDepends );
			
			return bDependencyMet;
		}
		
		private static TraceSource tsTracer = new TraceSource("FilterLib.RegStringChecker");
	}
}
