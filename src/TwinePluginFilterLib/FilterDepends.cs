using System;
using System.Collections.Generic;
using System.Diagnostics;

using PluginLib;
using PluginLib.Utility;
using PrivotixXmlData;

namespace FilterLib
{
    /// <summary>
    /// Dependency checker; main class of this namespace.
    /// </summary>
    public class FilterDepends
    {
        #region Delegates

        /// <summary>
        /// Dependency result callback.  Useful for a caller who wants to display
        /// the dependency result.
        /// </summary>
        public delegate void DependResult(string sDependency, bool bDependencyMet);

        #endregion // Delegates

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FilterDepends()
        {
        }

        #region Properties

        /// <summary>
        /// Stop checking dependencies on first failure.
        /// </summary>
        public bool StopOnFirstFailure
        {
            // Defaults to true. Set it to false to have CheckDepends check and report every
            // dependency even after one fails.
            get { return m_bStopOnFirstFailure; }
            set { m_bStopOnFirstFailure = value; }
        }

        /// <summary>
        /// Callback for dependency result.
        /// </summary>
        public DependResult DependResultCallback
        {
            // Set-only; null turns off the per-dependency report.
            set { m_dlgDependResult = value; }
        }

        /// <summary>
        /// Event logger callback.
        /// </summary>
        public PluginLib.Plugin.EventLogger EventLoggerCallback
        {
            // Set-only; without a logger, unexpected errors leave only the false result.
            set { m_dlgEventLogger = value; }
        }

        #endregion // Properties

        /// <summary>
        /// Checks BIOS version.
        /// </summary>
        /// <param name="md">Dependency</param>
        /// <returns>True if met, false otherwise.</returns>
        private bool CheckBiosVer(MachDepends md)
        {
            // Each helper builds a fresh checker per call, so no state carries over between
            // dependencies.
            BiosVerChecker bvc = new BiosVerChecker(md);
            bool bRet = bvc.CheckTarget();

            return bRet;
        }

        /// <summary>
        /// Checks COM object version.
        /// </summary>
        /// <param name="md">Dependency</param>
        /// <returns>True if met, false otherwise.</returns>
        private bool CheckComVer(MachDepends md)
        {
            ComVerChecker cvc = new ComVerChecker(md);
            bool bRet = cvc.CheckTarget();

            return bRet;
        }

        /// <summary>
        /// Checks file date.
        /// </summary>
        /// <param name="md">Dependency</param>
        /// <returns>True if met, false otherwise.</returns>
        private bool CheckFileDate(MachDepends md)
        {
            FileDateChecker fdc = new FileDateChecker(md);
            bool bRet = fdc.CheckTarget();

            return bRet;
        }

        /// <summary>
        /// Checks file size.
        /// </summary>
        /// <param name="md">Dependency</param>
        /// <returns>True if met, false otherwise.</returns>
        private bool CheckFileSize(MachDepends md)
        {
            FileSizeChecker fsc = new FileSizeChecker(md);
            bool bRet = fsc.CheckTarget();

            return bRet;
        }

        /// <summary>
        /// Checks file version.
        /// </summary>
        /// <param name="md">Dependency</param>
        /// <returns>True if met, false otherwise.</returns>
        private bool CheckFileVer(MachDepends md)
        {
            FileVerChecker fvc = new FileVerChecker(md);
            bool bRet = fvc.CheckTarget();

            return bRet;
        }

        /// <summary>
        /// Checks OS version.
        /// </summary>
        /// <param name="md">Dependency</param>
        /// <returns>True if met, false otherwise.</returns>
        private bool CheckOsVer(MachDepends md)
        {
            OsVerChecker ovc = new OsVerChecker(md);
            bool bRet = ovc.CheckTarget();

            return bRet;
        }

        /// <summary>
        /// Checks part number.
        /// </summary>
        /// <param name="md">Dependency</param>
        /// <returns>True if met, false otherwise.</returns>
        private bool CheckPartNum(MachDepends md)
        {
            PartNumChecker pnc = new PartNumChecker(md);
            bool bRet = pnc.CheckTarget();

            return bRet;
        }

        /// <summary>
        /// Checks a registry DWORD value.
        /// </summary>
        /// <param name="md">Dependency</param>
        /// <returns>True if met, false otherwise.</returns>
        private bool CheckRegDword(MachDepends md)
        {
            RegDwordChecker rdc = new RegDwordChecker(md);
            bool bRet = rdc.CheckTarget();

            return bRet;
        }

        /// <summary>
        /// Checks registry string value.
        /// </summary>
        /// <param name="md">Dependency</param>
        /// <returns>True if met, false otherwise.</returns>
        private bool CheckRegString(MachDepends md)
        {
            RegStringChecker rsc = new RegStringChecker(md);
            bool bRet = rsc.CheckTarget();

            return bRet;
        }

        /// <summary>
        /// Checks Plug and Play device.
        /// </summary>
        /// <param name="md">The dependency.</param>
        /// <returns>True if met, false otherwise.</returns>
        private bool CheckPnPDevice(MachDepends md)
        {
            PnPDeviceChecker pdc = new PnPDeviceChecker(md);
            bool bRet = pdc.CheckTarget();

            return bRet;
        }

        /// <summary>
        /// Checks Battery Serial Number
        /// </summary>
        /// <param name="md">The dependency.</param>
        /// <returns>True if met, false otherwise</returns>
        private bool CheckBatterySerialNum(MachDepends md)
        {
            BatteryNumChecker bdc = new BatteryNumChecker(md);
            bool bRet = bdc.CheckTarget();

            return bRet;
        }


        /// <summary>
        /// Checks an individual dependency.
        /// </summary>
        /// <param name="md"></param>
        /// <returns>true if dependency was met, false otherwise</returns>
        /// <exception cref="PluginException">Thrown if we don't recognize the dependency target specifier.</exception>
        private bool CheckDependency(MachDepends md)
        {
            // A checker either returns the result or throws PluginException; the by-name overload
            // turns those exceptions into a result.
            bool bDependencyMet = false;

            switch (md.Target)
            {
                case MachDepends.DependsTarget.bios:
                    bDependencyMet = CheckBiosVer(md);
                    break;
                case MachDepends.DependsTarget.com:
                    bDependencyMet = CheckComVer(md);
                    break;
                case MachDepends.DependsTarget.filedate:
                    bDependencyMet = CheckFileDate(md);
                    break;
                case MachDepends.DependsTarget.filesize:
                    bDependencyMet = CheckFileSize(md);
                    break;
                case MachDepends.DependsTarget.filever:
                    bDependencyMet = CheckFileVer(md);
                    break;
                case MachDepends.DependsTarget.os:
                    bDependencyMet = CheckOsVer(md);
                    break;
                case MachDepends.DependsTarget.partnum:
                    bDependencyMet = CheckPartNum(md);
                    break;
                case MachDepends.DependsTarget.regdword:
                    bDependencyMet = CheckRegDword(md);
                    break;
                case MachDepends.DependsTarget.regstring:
                    bDependencyMet = CheckRegString(md);
                    break;
                case MachDepends.DependsTarget.pnpdevice:
                    bDependencyMet = CheckPnPDevice(md);
                    break;
                // battery and battery10 share one checker, which reads ACPI for battery and WMI
                // for battery10.
                case MachDepends.DependsTarget.battery:
                    bDependencyMet = CheckBatterySerialNum(md);
                    break;
                case MachDepends.DependsTarget.battery10:
                    bDependencyMet = CheckBatterySerialNum(md);
                    break;
                // The caller counts this exception as not met.
                default:
                    // we don't support this target
                    throw new PluginException(
                        ReturnCode.nInvalidParameters,
                        "Unrecognized dependency target!");
            }

            return bDependencyMet;
        }

        /// <summary>
        /// Checks dependency by name.
        /// </summary>
        /// <param name="sDependency">Dependency name.</param>
        /// <param name="dictMachDepends"></param>
        /// <returns>True if dependency was met, false otherwise.</returns>
        private bool CheckDependency(string sDependency, Dictionary<string, MachDepends> dictMachDepends)
        {
            bool bDependencyMet = false;

            // Checker construction also runs inside this try, so constructor errors such as a bad
            // number or a short registry path are caught here.
            try
            {
                // get dependency by name from dictionary
                MachDepends md = dictMachDepends[sDependency];
                // A name missing from the dictionary throws KeyNotFoundException, which the
                // general catch below handles.
                bDependencyMet = CheckDependency(md);
            }
            catch (PluginException e)
            {
                // The nSuccess code marks an optional target that was not found.
                if (e.Code == ReturnCode.nSuccess)
                {
                    // optional dependency targets have m_bTargetReq set to false
                    //  when they are not met, they throw an Exception with a nSuccess code
                    //  we treat this as a success instead of failure
                    bDependencyMet = true;
                }
                else
                {
                    // Any other PluginException code, such as nDependencyFailure or
                    // nInvalidParameters, counts as not met.
                    bDependencyMet = false;
                    string sError = String.Format(
                    "Problem checking dependency [{0}]: {1}",
                    sDependency,
                    e.Message);
                }
            }
            catch (Exception e)
            {
                // Everything else, including format errors, missing keys and registry or WMI
                // exceptions, is logged at error level and counts as not met.
                string sError = String.Format(
                "Error checking dependency [{0}]: {1}",
                sDependency,
                e.Message);

                LogEvent(SeverityLevel.nError, sError);
            }

            return bDependencyMet;
        }

        /// <summary>
        /// Checks dependencies.
        /// </summary>
        /// <returns>True if all dependencies were met, false otherwise.</returns>
        public bool CheckDepends(LinkedList<string> listDependencies, Dictionary<string, MachDepends> dictMachDepends)
        {
            // An empty list returns true.
            bool bRetVal = true;
            bool bDependencyMet;

            // iterate thru dependencies
            foreach (string sDependency in listDependencies)
            {
                // Every name in the list should be in the dictionary; a missing one is logged and
                // reported as not met.
                bDependencyMet = CheckDependency(sDependency, dictMachDepends);

                // catch dependency checking result back via an optional delegate
                if (m_dlgDependResult != null)
                {
                    // The callback runs before the stop check, so a failing dependency is still
                    // reported before the loop exits.
                    m_dlgDependResult(sDependency, bDependencyMet);
                }

                // interpret check results
                if (bDependencyMet == false)
                {
                    // we don't meet overall
                    bRetVal = false;

                    // if we want to short-circuit the checking
                    if (m_bStopOnFirstFailure == true)
                    {
                        // break checking now and return failure
                        break;
                    }
                }
            }

            // True only if every dependency that was checked was met.
            return bRetVal;
        }

        /// <summary>
        /// Logs event, provided the caller implemented the custom delegate
        /// and registered it.
        /// </summary>
        /// <param name="nSeverity">Severity level (info/warn/error).</param>
        /// <param name="sError">Error string (message).</param>
        private void LogEvent(SeverityLevel nSeverity, string sError)
        {
            // With no delegate registered, the message is dropped.
            if (m_dlgEventLogger != null)
            {
                m_dlgEventLogger(nSeverity, sError);
            }
        }

        #region private dependency data

        /// <summary>
        /// Stop on first failure. Useful when your callback prints the
        /// dependency result now and you don't want to CheckDepends( ) to Exit Early.
        /// </summary>
        private bool m_bStopOnFirstFailure = true;

        /// <summary>
        /// Dependency result callback delegate.
        /// </summary>
        private DependResult m_dlgDependResult;

        /// <summary>
        /// Event logger callback delegate.
        /// </summary>
        private PluginLib.Plugin.EventLogger m_dlgEventLogger;

        private static TraceSource tsTracer = new TraceSource("FilterLib.FilterDepends");

        #endregion // private dependency data
    }
}
