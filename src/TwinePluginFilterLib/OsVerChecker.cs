using System;
using System.Diagnostics;

using PluginLib;
using PrivotixXmlData;
using libTMachInfo;

namespace FilterLib
{
	/// <summary>
	/// Class that holds variables and methods for OS version dependency checking.
	/// </summary>
	internal struct OsVerChecker
	{
		// os version to check
		private string m_sOsVersion;
		// dependency operator
		private MachDepends.DependsOp m_opDepends;
		
		/// <summary>
		/// Default constructor.
		/// </summary>
		public
			OsVerChecker( MachDepends md )
		{
			m_sOsVersion = md.Data;
			m_opDepends = md.Op;
		}
		
		/// <summary>
		/// Checks OS version dependency.
		/// </summary>
		/// <returns>True if met, false otherwise.</returns>
		public bool CheckTarget()
		{
			bool bDependencyMet = true;
			
			string sOsVer;
			// Revision is left out, so a configured "6.1.7601.0" compares as later than the OS,
			// while "6.1.7601" meets eq.
			Version verOs = Environment.OSVersion.Version;
			
			// convert to a string
			sOsVer = String.Format(
				"{0}.{1}.{2}",
				verOs.Major,
				verOs.Minor,
				verOs.Build);
			
			// test version
			int ret = Util.CompareVer( sOsVer, m_sOsVersion );
			
			// check for dependency relation
			bDependencyMet = Util.DependencyMetAll( ret, m_opDepends );
			
			return bDependencyMet;
		}
		
		private static TraceSource tsTracer = new TraceSource("FilterLib.OsVerChecker");
	}
}
