using System;
using System.Diagnostics;

using PluginLib;
using PrivotixXmlData;
using libTMachInfo;

namespace FilterLib
{
	/// <summary>
	/// Compares a file's version with the configured version using any of the six operators.
	/// </summary>
	internal struct FileVerChecker
	{
		/// <summary>
		/// When false, a missing file (nNullPath) becomes an nSuccess exception that the caller
		/// counts as met.
		/// </summary>
		private bool m_bTargetReq;
		// file version to compare
		private string m_sFileVersion;
		// fully qualified path to file
		private string m_sFilePath;
		// dependency operator
		private MachDepends.DependsOp m_opDepends;
		
		/// <summary>
		/// Default constructor.
		/// </summary>
		public
			FileVerChecker( MachDepends md )
		{
			m_bTargetReq = md.TargetReq;
			// Environment variables in the path are expanded once, at construction.
			m_sFilePath = System.Environment.ExpandEnvironmentVariables(md.GetProperPath());
			m_sFileVersion = md.Data;
			m_opDepends = md.Op;
		}
		
		/// <summary>
		/// Gets the version number of a file.
		/// </summary>
		/// <returns>Version number as a string</returns>
		/// <exception cref="PluginException">Query of file version failed.</exception>
		private string GetTarget()
		{
			string sVersion = null;
			
			CMachInfo mi = new CMachInfo();
			
			CMachInfo.ReturnCode nRet;
			
			nRet = mi.GetFileVersion( ref sVersion, m_sFilePath );
			
			// if it's an optional dependency target
			if ( !m_bTargetReq && nRet == CMachInfo.ReturnCode.nNullPath )
			{
				// target not found
				// skips
				throw new PluginException(
					PluginLib.ReturnCode.nSuccess,
					"Optional target not found.");
			}
			
			// Any other failure, even on an optional target, counts as not met.
			if ( nRet != CMachInfo.ReturnCode.nSuccess )
			{
				// unable to retrieve file version
				throw new PluginException(
					PluginLib.ReturnCode.nDependencyFailure,
					"Unable to retrieve file version!");
			}
			
			return sVersion;
		}
		
		/// <summary>
		/// Checks version for dependency.
		/// </summary>
		/// <returns>True if dependency is met, false otherwise.</returns>
		/// <exception cref="PluginException">Thrown if dependency failed for any reason.</exception>
		public bool CheckTarget()
		{
			// Both strings must parse as System.Version, and "1.2" is earlier than "1.2.0" because
			// a missing part compares lower.
			bool bDependencyMet = true;
			
			// get file version
			string sFileVersion = GetTarget();
			
			// compare versions
			int nRelation = Util.CompareVer( sFileVersion, m_sFileVersion );
			
			// check version for dependency
			bDependencyMet = Util.DependencyMetAll( nRelation, m_opDepends );
			
			return bDependencyMet;
		}
		
		private static TraceSource tsTracer = new TraceSource("FilterLib.FileVerChecker");
	}
}
