// Stand-in for the maker's PrivotixXmlData assembly (its XML data classes, which can't be had):
// only the members that FilterLib calls, plain public fields so that XmlSerializer reads them.
using System;
using System.Globalization;

namespace PrivotixXmlData
{
	/// <summary>
	/// One machine dependency.
	/// </summary>
	public class MachDepends
	{
		/// <summary>
		/// What a dependency checks.
		/// </summary>
		public enum DependsTarget
		{
			bios, com, filedate, filesize, filever, os, partnum, regdword, regstring, pnpdevice, battery, battery10
		}
		
		/// <summary>
		/// How the machine's value relates to Data.
		/// </summary>
		public enum DependsOp
		{
			eq, neq, gt, geq, lt, leq
		}
		
		public DependsTarget Target;
		public DependsOp Op;
		public string Data;
		// false: a missing file, registry value or COM class counts as met
		public bool TargetReq = true;
		// file path, registry path (HKLM\Software\Key\Value) or COM class GUID
		public string Path;
		
		/// <summary>
		/// Gets the path of the dependency's target.
		/// </summary>
		public string GetProperPath()
		{
			return Path;
		}
	}
	
	/// <summary>
	/// Conversions of XML data.
	/// </summary>
	public static class Util
	{
		/// <summary>
		/// Converts a date written yyyy-MM-dd.
		/// </summary>
		public static DateTime StringToDate( string sDate )
		{
			return DateTime.ParseExact( sDate, "yyyy-MM-dd", CultureInfo.InvariantCulture );
		}
	}
}
