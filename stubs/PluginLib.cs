// Stand-in for the maker's PluginLib assembly (the Twine plug-in framework, which can't be had):
// only the members that FilterLib calls.
using System;

namespace PluginLib
{
	/// <summary>
	/// Plug-in return codes.
	/// </summary>
	public enum ReturnCode
	{
		nSuccess,
		nInvalidParameters,
		nInvalidData,
		nDependencyFailure
	}
	
	/// <summary>
	/// Exception carrying a plug-in return code.
	/// </summary>
	public class PluginException : Exception
	{
		public PluginException( ReturnCode nCode, string sMessage )
			: base( sMessage )
		{
			Code = nCode;
		}
		
		/// <summary>
		/// Return code of the failure.
		/// </summary>
		public ReturnCode Code { get; private set; }
	}
	
	/// <summary>
	/// Plug-in base; holds the event logger delegate that a host hands in.
	/// </summary>
	public class Plugin
	{
		/// <summary>
		/// Event logger callback.
		/// </summary>
		public delegate void EventLogger( Utility.SeverityLevel nSeverity, string sMessage );
	}
}

namespace PluginLib.Utility
{
	/// <summary>
	/// Event severity level.
	/// </summary>
	public enum SeverityLevel
	{
		nInfo,
		nWarning,
		nError
	}
}
