using System;
using System.Diagnostics;

using PluginLib;
using PrivotixXmlData;
using libTMachInfo;

namespace FilterLib
{
	/// <summary>
	/// Class that holds variables and methods for file size dependency checking.
	/// </summary>
	internal struct FileSizeChecker
	{
		/// <summary>
		/// When false, a missing file (nNullPath) becomes an nSuccess exception that the caller
		/// counts as met.
		/// </summary>
		private bool m_bTargetReq;
		// file size to compare
		private long m_nFileSize;
		// fully qualified path to file
		private string m_sFilePath;
		// dependency operator
		private MachDepends.DependsOp m_opDepends;
		
		/// <summary>
		/// Default constructor.
		/// </summary>
		public
			FileSizeChecker( MachDepends md )
		{
			m_bTargetReq = md.TargetReq;
			m_sFilePath = System.Environment.ExpandEnvironmentVariables(md.GetProperPath());
			// Invariant culture keeps parsing independent of the machine locale. Non-numeric data
			// throws here, and that is logged and counted as not met.
			m_nFileSize = Int64.Parse(md.Data, System.Globalization.CultureInfo.InvariantCulture);
			m_opDepends = md.Op;
		}
		
		/// <summary>
		/// Gets the size of the file, in bytes.
		/// </summary>
		/// <returns>File size in bytes.</returns>
		/// <exception cref="PluginException">Query of file size failed.</exception>
		private long GetTarget()
		{
			long nTargetSize = 0;
			CMachInfo mi = new CMachInfo();
			
			CMachInfo.ReturnCode nRet;
			
			nRet = mi.GetFileSize( ref nTargetSize, m_sFilePath );
			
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
				// unable to retrieve file size
				throw new PluginException(
					PluginLib.ReturnCode.nDependencyFailure,
					"Unable to retrieve file size!");
			}
			
			return nTargetSize;
		}
		
		/// <summary>
		/// Checks for dependency.
		/// </summary>
		/// <returns>True if dependency is met, false otherwise.</returns>
		/// <exception cref="PluginException">Thrown if dependency failed for any reason.</exception>
		public bool CheckTarget()
		{
			bool bDependencyMet = true;
			
			// get target file's size
			long nFileSize = GetTarget();
			// compare sizes
			long lDiff = nFileSize - m_nFileSize;
			
			// check size for dependency
			switch ( m_opDepends )
			{
				// Sizes support only eq and neq; geq, gt, leq and lt throw nInvalidParameters,
				// which counts as not met.
				case MachDepends.DependsOp.eq:
					bDependencyMet = ( lDiff == 0 );
					break;
				case MachDepends.DependsOp.neq:
					bDependencyMet = ( lDiff != 0 );
					break;
				default:
					// this is an unknown relation
					throw new PluginException(
						PluginLib.ReturnCode.nInvalidParameters,
						"Unrecognized dependency operator!");
			}
			
			return bDependencyMet;
		}
		
		private static TraceSource tsTracer = new TraceSource("FilterLib.FileSizeChecker");
	}
}
