using System;
using System.Diagnostics;

using PluginLib;
using PrivotixXmlData;
using libTMachInfo;

namespace FilterLib
{
	/// <summary>
	/// Class that holds variables and methods for file date dependency checking.
	/// </summary>
	internal struct FileDateChecker
	{
		/// <summary>
		/// When false, an nNullPath result becomes an nSuccess exception that the caller counts as
		/// met.
		/// </summary>
		private bool m_bTargetReq;

		// file date to compare
		private DateTime m_dtFile;
		// fully qualified path to file
		private string m_sFilePath;
		// dependency operator
		private MachDepends.DependsOp m_opDepends;
		
		/// <summary>
		/// Default constructor.
		/// </summary>
		public
			FileDateChecker( MachDepends md )
		{
			m_bTargetReq = md.TargetReq;
			m_sFilePath = System.Environment.ExpandEnvironmentVariables(md.GetProperPath());
			// A date that cannot be parsed throws here, and FilterDepends logs it and counts the
			// dependency as not met.
			m_dtFile = PrivotixXmlData.Util.StringToDate( md.Data );
			m_opDepends = md.Op;
		}
		
		/// <summary>
		/// Gets the date of the file as reported by MachInfo.
		/// </summary>
		/// <returns>File date without the time part.</returns>
		/// <exception cref="PluginException">Thrown if query of file date fails.</exception>
		private DateTime GetTarget()
		{
			DateTime dtTargetDate = default(DateTime);
			CMachInfo mi = new CMachInfo();
			CMachInfo.ReturnCode nRet;
			
			nRet = mi.GetFileDateTime( ref dtTargetDate, m_sFilePath );
			
			// if it's an optional dependency target
			if ( !m_bTargetReq && nRet == CMachInfo.ReturnCode.nNullPath )
			{
				// target not found
				// skips this dependency
				throw new PluginException(
					PluginLib.ReturnCode.nSuccess,
					"Optional target not found.");
			}
			
			// Only nNullPath means missing; every other non-success code fails the dependency,
			// even for an optional target.
			if ( nRet != CMachInfo.ReturnCode.nSuccess )
			{
				// unable to retrieve file date
				throw new PluginException(
					PluginLib.ReturnCode.nDependencyFailure,
					"Unable to retrieve file date!");
			}
			
			// ignore time part
			return dtTargetDate.Date;
		}
		
		/// <summary>
		/// Checks for dependency.
		/// </summary>
		/// <returns>True if dependency if met, false otherwise.</returns>
		/// <exception cref="PluginException">Thrown if dependency failed for any reason.</exception>
		public bool CheckTarget()
		{
			bool bDependencyMet = true;
			// get target's file's date
			DateTime dtFile = GetTarget();
			// negative value indicates that xml date is latest by that relative amount (we specify target - dependency)
			TimeSpan ts = dtFile - m_dtFile;
			// Days truncates toward zero. A file three days older than the configured date gives
			// -3. If the configured date carries a time, -2.5 days gives -2.
			int daysDiff = ts.Days;
			
			// check version for dependency
			bDependencyMet = Util.DependencyMetAll( daysDiff, m_opDepends );
			
			return bDependencyMet;
		}
		
		private static TraceSource tsTracer = new TraceSource("FilterLib.FileDateChecker");
	}
}
