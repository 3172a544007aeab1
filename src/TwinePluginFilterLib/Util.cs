using System;
using System.Diagnostics;

using PluginLib;
using PrivotixXmlData;

namespace FilterLib
{
	/// <summary>
	/// Some utility functions required by the Filter Plugin.
	/// </summary>
	static class Util
	{
		/// <summary>
		/// Compares two versions.
		/// </summary>
		/// <param name="sVer1">Version 1.</param>
		/// <param name="sVer2">Version 2.</param>
		/// <returns>0 if versions are the same, positive number if version 1 is later, negative number if version 2 is later.</returns>
		public static int CompareVer( string sVer1, string sVer2 )
		{
			// Version needs two to four numeric parts. Null, "1" or "1.a" throws, and the caller
			// counts that as not met.
			Version v1 = new Version(sVer1);
			Version v2 = new Version(sVer2);
			// Missing parts compare lower than zero, so "1.2" is earlier than "1.2.0".
			int nRet = v1.CompareTo(v2);
			return nRet;
		}
		
		/// <summary>
		/// Checks dependency attributes.
		/// </summary>
		/// <param name="nRelation">Relation as computed from a comparer.</param>
		/// <param name="op">Operator to the dependency attribute.</param>
		/// <returns>True if DependLib dependency is met, false otherwise.</returns>
		/// <exception cref="PluginException">Unrecognized dependency attribute.</exception>
		public
			static bool DependencyMetAll( int nRelation, MachDepends.DependsOp op )
		{
			// Only the sign of nRelation matters, so 2 and 7 both meet gt and any comparer result
			// works.
			bool bDependencyMet = true;
			
			switch ( op )
			{
				case MachDepends.DependsOp.eq:
					bDependencyMet = ( nRelation == 0 );
					break;
				case MachDepends.DependsOp.geq:
					bDependencyMet = ( nRelation >= 0 );
					break;
				case MachDepends.DependsOp.gt:
					bDependencyMet = ( nRelation > 0 );
					break;
				case MachDepends.DependsOp.leq:
					bDependencyMet = ( nRelation <= 0 );
					break;
				case MachDepends.DependsOp.lt:
					bDependencyMet = ( nRelation < 0 );
					break;
				case MachDepends.DependsOp.neq:
					bDependencyMet = ( nRelation != 0 );
					break;
				default:
					// this is an unknown relation
					throw new PluginException(
						PluginLib.ReturnCode.nInvalidParameters,
						"Unrecognized dependency operator!");
			}
			
			return bDependencyMet;
		}
		
		private static TraceSource tsTracer = new TraceSource("FilterLib.Util");
	}
}
