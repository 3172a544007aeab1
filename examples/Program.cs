// Example caller of FilterLib: checks this machine against the MachDepends[] XML file named on the
// command line, prints each result and logged event, and exits 0 only when all are met.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using FilterLib;
using PrivotixXmlData;

namespace FilterExample
{
	static class Program
	{
		static int Main( string[] args )
		{
			if ( args.Length != 1 )
			{
				Console.Error.WriteLine( "usage: FilterExample.exe <depends.xml>" );
				return 2;
			}
			
			MachDepends[] amd;
			using ( StreamReader sr = new StreamReader( args[0] ) )
			{
				amd = (MachDepends[])new XmlSerializer( typeof( MachDepends[] ) ).Deserialize( sr );
			}
			
			// key each dependency by a readable name
			LinkedList<string> listDependencies = new LinkedList<string>();
			Dictionary<string, MachDepends> dictMachDepends = new Dictionary<string, MachDepends>();
			foreach ( MachDepends md in amd )
			{
				string sName = String.Format( "{0} {1} {2} {3}", md.Target, md.Op, md.Data, md.GetProperPath() ).Trim();
				listDependencies.AddLast( sName );
				dictMachDepends[sName] = md;
			}
			
			FilterDepends fd = new FilterDepends();
			fd.StopOnFirstFailure = false;
			fd.DependResultCallback = ( sDependency, bMet ) =>
				Console.WriteLine( "{0}: {1}", bMet ? "met" : "not met", sDependency );
			fd.EventLoggerCallback = ( nSeverity, sMessage ) =>
				Console.WriteLine( "{0}: {1}", nSeverity, sMessage );
			
			return fd.CheckDepends( listDependencies, dictMachDepends ) ? 0 : 1;
		}
	}
}
