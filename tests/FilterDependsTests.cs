/*
 * Tests FilterDepends.CheckDepends for each dependency target, and for how failures, optional
 * targets and stopping are handled. Every test instance gets a fresh temp directory holding the
 * XML snapshot, points TMACHINFO_SYSINFO at it, and may write registry keys; Dispose removes all
 * of these. Tests build dependencies with Dep, run them through Check as a caller would, and
 * assert the overall result. Some tests also assert the per-dependency results and logged events
 * that the constructor's callbacks collect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;

using PrivotixXmlData;
using Op = PrivotixXmlData.MachDepends.DependsOp;
using Target = PrivotixXmlData.MachDepends.DependsTarget;

namespace FilterLib.Tests
{
	public class FilterDependsTests : IDisposable
	{
		/// <summary>
		/// The snapshot has one BIOS version, one SKU, two PnP device IDs and two battery serials,
		/// so battery index 0 reads SN000 and index 1 reads SN123ABC; &amp;amp; is the XML escape
		/// for the &amp; in the USB device ID.
		/// </summary>
		private const string S_SYSINFO =
			"<SysInfoWMI><Win32_BIOS><SMBIOSBIOSVersion>F.20</SMBIOSBIOSVersion></Win32_BIOS>" +
			"<Win32_ComputerSystem><SystemSKUNumber>8AB12UT#ABA</SystemSKUNumber></Win32_ComputerSystem>" +
			"<Win32_PnPEntity><DeviceID>ACPI\\PNP0A03</DeviceID></Win32_PnPEntity>" +
			"<Win32_PnPEntity><DeviceID>USB\\VID_0BDA&amp;PID_58F4\\1</DeviceID></Win32_PnPEntity>" +
			"<BatteryStaticData><SerialNumber>SN000</SerialNumber></BatteryStaticData>" +
			"<BatteryStaticData><SerialNumber>SN123ABC</SerialNumber></BatteryStaticData></SysInfoWMI>";
		/// <summary>
		/// Created under HKCU by the registry tests, which write the values Dword and Str there.
		/// </summary>
		private const string S_REGKEY = "Software\\FilterLibTests";
		
		private readonly string m_sDir = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() );
		/// <summary>
		/// A new random CLSID, so the com tests register a class that no machine already has.
		/// </summary>
		private readonly string m_sClsid = "{" + Guid.NewGuid() + "}";
		// a file with a version resource: FilterLib itself, version 1.0.0.0
		private readonly string m_sVersioned = typeof( FilterDepends ).Assembly.Location;
		/// <summary>
		/// Left with default settings; StopOnFirstFailureDecidesHowManyAreChecked relies on the
		/// default stopping at the first unmet dependency.
		/// </summary>
		private readonly FilterDepends m_fd = new FilterDepends();
		private readonly List<bool> m_lResults = new List<bool>();
		private readonly List<string> m_lEvents = new List<string>();
		
		public FilterDependsTests()
		{
			Directory.CreateDirectory( m_sDir );
			File.WriteAllText( Path.Combine( m_sDir, "sysinfo.xml" ), S_SYSINFO );
			// Set before any check runs, because CMachInfo.GetValues reads this variable on every
			// query.
			Environment.SetEnvironmentVariable( "TMACHINFO_SYSINFO", Path.Combine( m_sDir, "sysinfo.xml" ) );
			m_fd.DependResultCallback = ( s, b ) => m_lResults.Add( b );
			// The severity is formatted by its enum name, such as nError, which
			// MissingNameIsNotMetAndLogged looks for.
			m_fd.EventLoggerCallback = ( n, s ) => m_lEvents.Add( n + ": " + s );
		}
		
		public void Dispose()
		{
			Environment.SetEnvironmentVariable( "TMACHINFO_SYSINFO", null );
			Directory.Delete( m_sDir, true );
			// Passing false keeps Dispose from throwing when a test never created the key.
			Registry.CurrentUser.DeleteSubKeyTree( S_REGKEY, false );
			Registry.ClassesRoot.DeleteSubKeyTree( "CLSID\\" + m_sClsid, false );
		}
		
		private static MachDepends Dep( Target target, Op op, string sData, string sPath = null, bool bReq = true )
		{
			return new MachDepends { Target = target, Op = op, Data = sData, Path = sPath, TargetReq = bReq };
		}
		
		// checks the dependencies as a caller does, named d0, d1, ...
		private bool Check( params MachDepends[] amd )
		{
			LinkedList<string> list = new LinkedList<string>();
			Dictionary<string, MachDepends> dict = new Dictionary<string, MachDepends>();
			for ( int i = 0; i < amd.Length; i++ )
			{
				// The names only need to be unique and to match the dictionary keys.
				list.AddLast( "d" + i );
				dict["d" + i] = amd[i];
			}
			return m_fd.CheckDepends( list, dict );
		}
		
		private string WriteFile( string sName, string sText )
		{
			string sPath = Path.Combine( m_sDir, sName );
			File.WriteAllText( sPath, sText );
			return sPath;
		}
		
		[Fact]
		public void Bios()
		{
			// The snapshot BIOS version equals Data, so geq holds and gt does not.
			Assert.True( Check( Dep( Target.bios, Op.geq, "F.20" ) ) );
			Assert.False( Check( Dep( Target.bios, Op.gt, "F.20" ) ) );
		}
		
		[Fact]
		public void Com()
		{
			// The key's default value names the server file, and the com target is expected to
			// compare that file's version, 1.0.0.0.
			Registry.SetValue( "HKEY_CLASSES_ROOT\\CLSID\\" + m_sClsid + "\\LocalServer32", "", m_sVersioned );
			Assert.True( Check( Dep( Target.com, Op.eq, "1.0.0.0", m_sClsid ) ) );
			Assert.False( Check( Dep( Target.com, Op.gt, "1.0.0.0", m_sClsid ) ) );
			// a server file with no version resource is a dependency failure, not an error
			Registry.SetValue( "HKEY_CLASSES_ROOT\\CLSID\\" + m_sClsid + "\\LocalServer32", "", WriteFile( "plain.txt", "x" ) );
			Assert.False( Check( Dep( Target.com, Op.neq, "1.0", m_sClsid ) ) );
			Assert.Empty( m_lEvents );
		}
		
		[Fact]
		public void FileDate()
		{
			string sPath = WriteFile( "date.txt", "x" );
			// A late-evening time still meets eq for the day named in Data, so only the date part
			// is expected to count.
			File.SetLastWriteTime( sPath, new DateTime( 2020, 5, 10, 23, 0, 0 ) );
			Assert.True( Check( Dep( Target.filedate, Op.eq, "2020-05-10", sPath ) ) );
			Assert.False( Check( Dep( Target.filedate, Op.gt, "2020-05-10", sPath ) ) );
		}
		
		[Fact]
		public void FileSize()
		{
			string sPath = WriteFile( "size.txt", "12345" );
			// File.WriteAllText writes UTF-8 without a byte order mark, so 12345 is exactly 5
			// bytes.
			Assert.True( Check( Dep( Target.filesize, Op.eq, "5", sPath ) ) );
			Assert.False( Check( Dep( Target.filesize, Op.eq, "6", sPath ) ) );
		}
		
		[Fact]
		public void FileVer()
		{
			Assert.True( Check( Dep( Target.filever, Op.lt, "1.0.0.10", m_sVersioned ) ) );
			Assert.False( Check( Dep( Target.filever, Op.neq, "1.0.0.0", m_sVersioned ) ) );
		}
		
		[Fact]
		public void Os()
		{
			// Holds on any machine whose OS version is at least 1.0 and below 999.0.
			Assert.True( Check( Dep( Target.os, Op.geq, "1.0" ) ) );
			Assert.False( Check( Dep( Target.os, Op.geq, "999.0" ) ) );
		}
		
		[Fact]
		public void PartNum()
		{
			// Neither word equals the whole SKU 8AB12UT#ABA, yet eq holds, so one space-separated
			// entry, 8AB12, is expected to match its start.
			Assert.True( Check( Dep( Target.partnum, Op.eq, "XYZ 8AB12" ) ) );
			Assert.False( Check( Dep( Target.partnum, Op.neq, "XYZ 8AB12" ) ) );
		}
		
		[Fact]
		public void RegDword()
		{
			Registry.CurrentUser.CreateSubKey( S_REGKEY ).SetValue( "Dword", 7, RegistryValueKind.DWord );
			Assert.True( Check( Dep( Target.regdword, Op.geq, "7", "HKCU\\" + S_REGKEY + "\\Dword" ) ) );
			Assert.False( Check( Dep( Target.regdword, Op.gt, "7", "HKCU\\" + S_REGKEY + "\\Dword" ) ) );
		}
		
		[Fact]
		public void RegString()
		{
			Registry.CurrentUser.CreateSubKey( S_REGKEY ).SetValue( "Str", "abc" );
			Assert.True( Check( Dep( Target.regstring, Op.eq, "abc", "HKEY_CURRENT_USER\\" + S_REGKEY + "\\Str" ) ) );
			Assert.False( Check( Dep( Target.regstring, Op.lt, "abc", "HKEY_CURRENT_USER\\" + S_REGKEY + "\\Str" ) ) );
		}
		
		[Fact]
		public void PnPDevice()
		{
			// The lower-case prefix meets eq against USB\VID_0BDA&PID_58F4\1, so the match is
			// expected to ignore case.
			Assert.True( Check( Dep( Target.pnpdevice, Op.eq, "usb\\vid_0bda" ) ) );
			Assert.False( Check( Dep( Target.pnpdevice, Op.neq, "usb\\vid_0bda" ) ) );
		}
		
		[Fact]
		public void BatteryAcpiChecksBothBatteries()
		{
			// SN1?3 can match only SN123ABC, the second battery, so every battery is expected to
			// be tried, with ? taking one character.
			Assert.True( Check( Dep( Target.battery, Op.eq, "SN1?3" ) ) );
			Assert.False( Check( Dep( Target.battery, Op.eq, "SN9" ) ) );
		}
		
		[Fact]
		public void BatteryWmi()
		{
			// battery10 reads only the first serial: SN0 starts SN000, while SN1 matches only the
			// second battery.
			Assert.True( Check( Dep( Target.battery10, Op.eq, "SN0" ) ) );
			Assert.False( Check( Dep( Target.battery10, Op.eq, "SN1" ) ) );
		}
		
		[Fact]
		public void StopOnFirstFailureDecidesHowManyAreChecked()
		{
			MachDepends mdMet = Dep( Target.bios, Op.eq, "F.20" );
			MachDepends mdNotMet = Dep( Target.bios, Op.neq, "F.20" );
			// Checking stops after the unmet second dependency, so only two results are reported.
			Assert.False( Check( mdMet, mdNotMet, mdMet ) );
			Assert.Equal( new[] { true, false }, m_lResults );
			
			m_lResults.Clear();
			m_fd.StopOnFirstFailure = false;
			Assert.False( Check( mdMet, mdNotMet, mdMet ) );
			Assert.Equal( new[] { true, false, true }, m_lResults );
		}
		
		[Fact]
		public void MissingTargetIsMetOnlyWhenOptional()
		{
			string sFile = Path.Combine( m_sDir, "none.dll" );
			string sReg = "HKCU\\" + S_REGKEY + "\\None";
			// With TargetReq false, a missing file, registry value or COM class counts as met;
			// each fails once it is required.
			Assert.True( Check(
				Dep( Target.filever, Op.eq, "1.0", sFile, false ),
				Dep( Target.regdword, Op.eq, "1", sReg, false ),
				Dep( Target.com, Op.eq, "1.0", m_sClsid, false ) ) );
			Assert.False( Check( Dep( Target.filever, Op.eq, "1.0", sFile ) ) );
			Assert.False( Check( Dep( Target.regdword, Op.eq, "1", sReg ) ) );
			Assert.False( Check( Dep( Target.com, Op.eq, "1.0", m_sClsid ) ) );
		}
		
		[Fact]
		public void OperatorThatACheckerDoesNotTakeIsNotMet()
		{
			string sPath = WriteFile( "size.txt", "12345" );
			// Each of these targets is expected to reject geq as not met, instead of comparing.
			Assert.False( Check( Dep( Target.filesize, Op.geq, "5", sPath ) ) );
			Assert.False( Check( Dep( Target.partnum, Op.geq, "8AB12" ) ) );
			Assert.False( Check( Dep( Target.pnpdevice, Op.geq, "USB" ) ) );
			Assert.False( Check( Dep( Target.battery10, Op.geq, "SN0" ) ) );
		}
		
		[Fact]
		public void InvalidRegistryPathIsNotMet()
		{
			// Str has no hive part and HKC is no hive, so Registry.GetValue throws and
			// ReadRegistry returns nFailure; unlike a missing value, this stays not met even when
			// the target is optional.
			Assert.False( Check( Dep( Target.regstring, Op.eq, "abc", "Str" ) ) );
			Assert.False( Check( Dep( Target.regdword, Op.eq, "1", "HKC\\Dword", false ) ) );
		}
		
		[Fact]
		public void MissingNameIsNotMetAndLogged()
		{
			LinkedList<string> list = new LinkedList<string>( new[] { "nosuch" } );
			// A name missing from the dictionary gives one false result and a single nError event.
			Assert.False( m_fd.CheckDepends( list, new Dictionary<string, MachDepends>() ) );
			Assert.Equal( new[] { false }, m_lResults );
			Assert.Contains( "nError", Assert.Single( m_lEvents ) );
		}
	}
}
