using System;
using System.Diagnostics;

using PluginLib;
using PrivotixXmlData;
using libTMachInfo;

namespace FilterLib
{
	/// <summary>
	/// Class that holds variables and methods for computer part number dependency checking.
	/// </summary>
	internal struct PartNumChecker
	{
		// max number of part numbers that can be passed
		// prevents querying too many part numbers
		private const int N_MAX_PART_NUMBERS = 20;
		
		// list of part numbers
		private string[] m_asPartNumbers;
		// dependency operator
		private MachDepends.DependsOp m_opDepends;
		
		/// <summary>
		/// Default constructor.
		/// </summary>
		public
			PartNumChecker( MachDepends md )
		{
			// split input by white space
			m_asPartNumbers = md.Data.Split( (char[])null, N_MAX_PART_NUMBERS, StringSplitOptions.RemoveEmptyEntries );
			
			// A null separator splits on white space. With the limit of 20, the 20th entry holds
			// the rest of the string unsplit.
			m_opDepends = md.Op;
		}
		
		/// <summary>
		/// Gets the computer part number.
		/// </summary>
		/// <returns>Part number of this computer</returns>
		/// <exception cref="PluginException">GetSystemInfo query failed.</exception>
		private string GetTarget()
		{
			string sPartNum = null;
			
			CMachInfo mi = new CMachInfo();
			
			CMachInfo.ReturnCode nRet;
			
			nRet = mi.GetValue( ref sPartNum, CMachInfo.eGetValue.nPartNumber );
			
			if ( nRet != CMachInfo.ReturnCode.nSuccess )
			{
				// unable to retrieve part number
				throw new PluginException(
					PluginLib.ReturnCode.nDependencyFailure,
					"Unable to retrieve part number!");
			}
			
			return sPartNum;
		}
		
		/// <summary>
		/// Checks part number dependency.
		/// </summary>
		/// <returns>True if dependency is met, false otherwise.</returns>
		/// <exception cref="PluginException">Thrown if DependsOp relation is other than [eq|neq]</exception>
		public bool CheckTarget()
		{
			// An empty list leaves this false for both operators.
			bool bDependencyMet = false;
			
			// A failed query throws nDependencyFailure, which the caller counts as not met.
			string sPartNum = GetTarget();
			
			// iterate thru list of part numbers
			foreach( string sPartNumComp in m_asPartNumbers )
			{
				// This is a case-sensitive prefix match using invariant culture rules.
				bool bRet =
					sPartNum.StartsWith(
						sPartNumComp,
						false,
						System.Globalization.CultureInfo.InvariantCulture);
				
				// eq is met when any listed prefix matches.
				if ( m_opDepends == MachDepends.DependsOp.eq )
				{
					bDependencyMet = bRet;
					
					// if no match, try next pn
					if( !bDependencyMet )
					{
						continue;
					}
					//  else, we're good
					else
					{
						break;
					}
				}
				else if ( m_opDepends == MachDepends.DependsOp.neq )
				{
					// neq is met only when no listed prefix matches; the first match ends the loop
					// with false.
					bDependencyMet = !bRet;
					
					// if we should not match this pn, we're bad
					if( !bDependencyMet )
					{
						break;
					}
					// else, try next pn
					else
					{
						continue;
					}
				}
				else
				{
					// this is an unknown relation
					throw new PluginException(
						PluginLib.ReturnCode.nInvalidParameters,
						"Unrecognized dependency operator!");
				}
			}
			
			return bDependencyMet;
		}
		
		private static TraceSource tsTracer = new TraceSource("FilterLib.PartNumChecker");
	}
}
