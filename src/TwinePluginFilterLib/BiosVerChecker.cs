using System;
using System.Diagnostics;

using PluginLib;
using PrivotixXmlData;
using libTMachInfo;

namespace FilterLib
{
	/// <summary>
	/// Class that holds variables and methods for BIOS version dependency
	/// checking.
	/// </summary>
	internal struct BiosVerChecker
	{
		// BIOS version string to check
		private string m_sBiosVer;
		// dependency operator
		private MachDepends.DependsOp m_opDepends;
		
		/// <summary>
		/// Default constructor.
		/// </summary>
		public
			BiosVerChecker( MachDepends md )
		{
			// The configured version stays a plain string and is never parsed as a Version.
			m_sBiosVer = md.Data;
			m_opDepends = md.Op;
		}
		
		/// <summary>
		/// Gets the BIOS version number.
		/// </summary>
		/// <returns>BIOS version number as a string.</returns>
		/// <exception cref="PluginException">Thrown if GetSystemInfo query fails.</exception>
		private string GetTarget()
		{
			string sBiosVer = null;
			CMachInfo mi = new CMachInfo();
			
			CMachInfo.ReturnCode nRet;
			
			nRet = mi.GetValue( ref sBiosVer, CMachInfo.eGetValue.nBiosVersion );
			
			// There is no optional-target path here, so a failed query always fails the
			// dependency.
			if ( nRet != CMachInfo.ReturnCode.nSuccess )
			{
				// unable to retrieve BIOS version
				throw new PluginException(
					PluginLib.ReturnCode.nDependencyFailure,
					"Unable to retrieve BIOS version!");
			}
			
			return sBiosVer;
		}
		
		/// <summary>
		/// Checks BIOS version dependency.
		/// </summary>
		/// <returns>true if dependency is met, false otherwise.</returns>
		/// <exception cref="PluginException">Thrown if DependOp relation is not operator uses allowed.</exception>
		public bool CheckTarget()
		{
			// The comparison is ordinal, character by character, so "10" sorts before "9".
			// DependencyMetAll accepts all six operators.
			bool bDependencyMet = true;
			
			// get BIOS version
			string sBiosVer = GetTarget();
			
			// compare BIOS version
			int ret = String.CompareOrdinal(sBiosVer, m_sBiosVer);
			
			// check version for dependency
			bDependencyMet = Util.DependencyMetAll(ret, m_opDepends);
			
			return bDependencyMet;
		}
		
		private static TraceSource tsTracer = new TraceSource("FilterLib.BiosVerChecker");
	}
}
