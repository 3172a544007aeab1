using System;
using System.Diagnostics;

using PluginLib;
using PrivotixXmlData;
using libTMachInfo;

namespace FilterLib
{
	/// <summary>
	/// Class that holds variables and methods for Plug and Play device dependency
	/// checking.
	/// </summary>
	class PnPDeviceChecker
	{
		// device ID to check
		private string m_sDeviceID;
		// dependency operator
		private MachDepends.DependsOp m_opDepends;
		
		/// <summary>
		/// Default constructor.
		/// </summary>
		public
			PnPDeviceChecker( MachDepends md )
		{
			m_sDeviceID = md.Data;
			m_opDepends = md.Op;
		}
		
		/// <summary>
		/// Checks Plug and Play device dependency.
		/// </summary>
		/// <returns>True if dependency is met, false otherwise.</returns>
		/// <exception cref="PluginException">Thrown if DependsOp relation is not operator uses allowed.</exception>
		public bool CheckTarget()
		{
			// The result stays false when the WMI query fails or returns no devices, whatever the
			// operator.
			bool bDependencyMet = false;
			
			// query WMI for PnP devices
			string[] asPnPDevices = null;
			CMachInfo mi = new CMachInfo();
			CMachInfo.ReturnCode nRet =
				mi.GetValues(
					ref asPnPDevices,
					"/SysInfoWMI/Win32_PnPEntity/DeviceID" );
			
			if( nRet == CMachInfo.ReturnCode.nSuccess )
			{
				// iterate thru list of PnP device IDs
				foreach( string sPnPDeviceID in asPnPDevices )
				{
					// The prefix match ignores case, so a shorter configured ID covers every
					// device ID that starts with it.
					bool bRet =
						sPnPDeviceID.StartsWith(
							m_sDeviceID,
							true,
							System.Globalization.CultureInfo.InvariantCulture);
					
					// eq is met when any device ID starts with the configured ID.
					if ( m_opDepends == MachDepends.DependsOp.eq )
					{
						bDependencyMet = bRet;
						
						// if no match, try next device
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
						// neq is met only when no device ID starts with it; the first match ends
						// the loop with false.
						bDependencyMet = !bRet;
						
						// if no match, try next device
						if( !bRet )
						{
							continue;
						}
						// else, we should not match this device, we're bad
						else
						{
							break;
						}
					}
					else
					{
						// this is an unknown operator
						throw new PluginException(
							PluginLib.ReturnCode.nInvalidParameters,
							"Unrecognized dependency operator!");
					}
				}
			}
			
			return bDependencyMet;
		}
		
		private static TraceSource tsTracer = new TraceSource("FilterLib.PnPDeviceChecker");
	}
}
