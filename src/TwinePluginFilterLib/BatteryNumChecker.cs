using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

using PluginLib;
using PrivotixXmlData;
using libTMachInfo;

namespace FilterLib
{
	/// <summary>
	/// Class that holds variables and methods for battery serial number dependency checking.
	/// </summary>
	internal class BatteryNumChecker
	{
		// striped battery serial number to check
		private string m_sBatteryNum;
		// dependency operator
		private MachDepends.DependsOp m_opDepends;
		// dependency target: battery number
		private MachDepends.DependsTarget m_dtTarget;
		
		/// <summary>
		/// Default constructor.
		/// </summary>
		public BatteryNumChecker(MachDepends md)
		{
			// The pattern is stored as written; MatchSerialNum turns it into a regular expression
			// on every call.
			m_sBatteryNum = md.Data;
			m_opDepends = md.Op;
			m_dtTarget = md.Target;
		}
		
		/// <summary>
		/// Checks battery serial number dependency.
		/// </summary>
		/// <returns>True if dependency is met, false otherwise.</returns>
		public bool CheckTarget()
		{
			bool bDependencyMet = false;
			string sSerialNum = "";
			CMachInfo mi = new CMachInfo();
			CMachInfo.ReturnCode nRet;
			
			// battery reads ACPI battery indices 0 and 1. Any other target, such as battery10,
			// reads WMI. A failed ACPI call keeps the earlier result.
			if( m_dtTarget == MachDepends.DependsTarget.battery )
			{
				// right now it is not certain how many ACPI batteries there could be
				for( uint i = 0; i < 2; i++ )
				{
					// try get serial num via ACPI call
					nRet = mi.GetBatterySerialNumberACPI( ref sSerialNum, i );
					// if success
					if( nRet == CMachInfo.ReturnCode.nSuccess )
					{
						// if we got a serial number
						bDependencyMet = sSerialNum != "" && MatchSerialNum( sSerialNum );
						// if it checked out, return immediately
						if( bDependencyMet )
						{
							// With neq, the first battery whose serial does not match is enough.
							// An empty serial counts as not met and skips MatchSerialNum, so an
							// unknown operator raises no error then.
							break;
						}
					}
				}
			}
			else
			{
				// try get serial num via WMI
				nRet = mi.GetBatterySerialNumberWMI( ref sSerialNum );
				// if success
				if( nRet == CMachInfo.ReturnCode.nSuccess )
				{
					// match saved pattern to gathered serial num
					bDependencyMet = MatchSerialNum( sSerialNum );
				}
			}
			
			return bDependencyMet;
		}
		
		/// <summary>
		/// Matches XML pattern to string using Regex.
		/// </summary>
		/// <returns>True if match successful, false otherwise.</returns>
		/// <exception cref="PluginException">Thrown if DependsOp is other than [eq|neq].</exception>
		public bool MatchSerialNum( string sSerialNumCompare )
		{
			// Only "?" is translated, to any single character, and other regex characters keep
			// their meaning. "^" anchors the start but not the end, so "AB?1" matches "ABX123".
			bool bRelation = false;
			// make into regex string
			string sRegExpr = ("^" + m_sBatteryNum.Replace("?", "."));
			// construct the regex object
			Regex reNum = new Regex(sRegExpr);
			
			// do the dependency matching
			bool bRet = reNum.IsMatch(sSerialNumCompare);
			
			switch( m_opDepends )
			{
				case MachDepends.DependsOp.eq:
					bRelation = bRet;
					break;
				case MachDepends.DependsOp.neq:
					bRelation = bRet != true;
					break;
				default:
					// this is an unknown operator
					throw new PluginException(
						PluginLib.ReturnCode.nInvalidParameters,
						"Unrecognized dependency operator!");
			}
			
			return bRelation;
		}
		
		private static TraceSource tsTracer = new TraceSource("FilterLib.BatteryNumChecker");
	}
}
