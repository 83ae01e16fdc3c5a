/*
 * Gathers facts about the machine, process and thread as strings and serializes them to XML. Only
 * one instance is cached, in a static field, and Create hands it out. The first read of any
 * property calls GetIntrinsicData, which fills every field at once, so later reads return the same
 * snapshot. A value that fails to read is replaced by an error text rather than throwing. ToXml
 * leaves out the machine name and command line unless the configuration allows private
 * information.
 */
using System;
using System.Globalization;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using System.Xml;
using CodeSmith.Core;
using CodeSmith.Core.IO;

namespace CodeSmith.Insight.Client.ExtendedInfo
{
    public class MachineInfo
    {
        public const string XmlNamespace = "http://schemas.codesmithtools.com/insight/machinedata";

        #region Private Members

        /// <summary>
        /// Becomes true only at the end of GetIntrinsicData; every getter checks it, so the data is
        /// collected once per instance.
        /// </summary>
        private bool _dataFilled;
        private string _machineName;
        private string _operatingSystemVersion;
        private string _processorCount;
        private string _workingSetMemoryCount;
        private string _clrVersion;
        private string _commandLine;
        private string _appDomainName;
        private string _processID;
        private string _processName;
        private string _threadName;
        private string _win32ThreadId;
        private string _architecture;

        #endregion

        /// <summary>
        /// The constructor is private, so instances come only from Create.
        /// </summary>
        private MachineInfo()
        {
        }

        #region Properties

        public string MachineName
        {
            get
            {
                // All getters share this check. Whichever property is read first triggers a full
                // collection of every field, not just its own.
                if (!_dataFilled)
                {
                    GetIntrinsicData();
                }

                return _machineName;
            }
        }

        public string OperatingSystemVersion
        {
            get
            {
                if (!_dataFilled)
                {
                    GetIntrinsicData();
                }

                return _operatingSystemVersion;
            }
        }

        public string ProcessorCount
        {
            get
            {
                if (!_dataFilled)
                {
                    GetIntrinsicData();
                }

                return _processorCount;
            }
        }

        public string WorkingSetMemoryCount
        {
            get
            {
                if (!_dataFilled)
                {
                    GetIntrinsicData();
                }

                return _workingSetMemoryCount;
            }
        }

        public string ClrVersion
        {
            get
            {
                if (!_dataFilled)
                {
                    GetIntrinsicData();
                }

                return _clrVersion;
            }
        }

        public string CommandLine
        {
            get
            {
                if (!_dataFilled)
                {
                    GetIntrinsicData();
                }

                return _commandLine;
            }
        }

        public string AppDomainName
        {
            get
            {
                if (!_dataFilled)
                {
                    GetIntrinsicData();
                }

                return _appDomainName;
            }
        }

        public string ProcessID
        {
            get
            {
                if (!_dataFilled)
                {
                    GetIntrinsicData();
                }

                return _processID;
            }
        }

        public string ProcessName
        {
            get
            {
                if (!_dataFilled)
                {
                    GetIntrinsicData();
                }

                return _processName;
            }
        }

        public string ThreadName
        {
            get
            {
                if (!_dataFilled)
                {
                    GetIntrinsicData();
                }

                return _threadName;
            }
        }

        public string Win32ThreadId
        {
            get
            {
                if (!_dataFilled)
                {
                    GetIntrinsicData();
                }

                return _win32ThreadId;
            }
        }

        public string Architecture
        {
            get
            {
                if (!_dataFilled)
                {
                    GetIntrinsicData();
                }

                return _architecture;
            }
        }

        #endregion
	
        #region Private Methods

        /// <summary>
        /// Each value is read in its own try block, so one failing source leaves the others intact;
        /// the failed field then holds "Unable to read intrinsic property." plus the exception
        /// message.
        /// </summary>
        private void GetIntrinsicData()
        {
            try
            {
                _operatingSystemVersion = Environment.OSVersion.VersionString;
            }
            catch (Exception ex)
            {
                _operatingSystemVersion = string.Format("Unable to read intrinsic property.  Error message: {0}", ex.Message);
            }
            try
            {
                _processorCount = Environment.ProcessorCount.ToString();
            }
            catch (Exception ex)
            {
                _processorCount = string.Format("Unable to read intrinsic property.  Error message: {0}", ex.Message);
            }
            try
            {
                _machineName = Environment.MachineName;
            }
            catch (Exception ex)
            {
                _machineName = string.Format("Unable to read intrinsic property.  Error message: {0}", ex.Message);
            }
            try
            {
                _workingSetMemoryCount = Environment.WorkingSet.ToString();
            }
            catch (Exception ex)
            {
                _workingSetMemoryCount = string.Format("Unable to read intrinsic property.  Error message: {0}", ex.Message);
            }
            try
            {
                _commandLine = Environment.CommandLine;
            }
            catch (Exception ex)
            {
                _commandLine = string.Format("Unable to read intrinsic property.  Error message: {0}", ex.Message);
            }
            try
            {
                // The invariant number format keeps the digits free of culture-specific
                // formatting.
                _processID = NativeMethods.GetCurrentProcessId().ToString(NumberFormatInfo.InvariantInfo);
            }
            catch (Exception ex)
            {
                _processID = string.Format("Unable to read intrinsic property.  Error message: {0}", ex.Message);
            }
            try
            {
                // Stores the text that GetModuleFileName leaves in a 1024-character buffer for the
                // handle returned by GetModuleHandle(null), rather than a short process name.
                _processName = GetProcessName();
            }
            catch (Exception ex)
            {
                _processName = string.Format("Unable to read intrinsic property.  Error message: {0}", ex.Message);
            }
            try
            {
                _win32ThreadId = NativeMethods.GetCurrentThreadId().ToString(NumberFormatInfo.InvariantInfo);
            }
            catch (Exception ex)
            {
                _win32ThreadId = string.Format("Unable to read intrinsic property.  Error message: {0}", ex.Message);
            }
            try
            {
                // Reports the bitness of the operating system, not of the process, so a 32-bit
                // process on a 64-bit system yields "x64".
                _architecture = Is64BitOperatingSystem() ? "x64" : "x86";
            }
            catch (Exception ex)
            {
                _architecture = string.Format("Unable to read intrinsic property.  Error message: {0}", ex.Message);
            }
            try
            {
                _clrVersion = Environment.Version.ToString();
            }
            catch (Exception ex)
            {
                _clrVersion = string.Format("Unable to read intrinsic property.  Error message: {0}", ex.Message);
            }
            try
            {
                _appDomainName = AppDomain.CurrentDomain.FriendlyName;
            }
            catch (Exception ex)
            {
                _appDomainName = string.Format("Unable to read intrinsic property.  Error message: {0}", ex.Message);
            }
            try
            {
                // Name and id are those of the thread that triggered the collection. Because the
                // instance is cached, later callers on other threads see the same values unless
                // Create(true) replaced the cache.
                _threadName = Thread.CurrentThread.Name;
            }
            catch (Exception ex)
            {
                _threadName = string.Format("Unable to read intrinsic property.  Error message: {0}", ex.Message);
            }

            _dataFilled = true;
        }

        private static string GetProcessName()
        {
            StringBuilder sb = new StringBuilder(1024);
            NativeMethods.GetModuleFileName(NativeMethods.GetModuleHandle(null), sb, sb.Capacity);
            return sb.ToString();
        }

        /// <summary>
        /// An 8-byte pointer means a 64-bit process and answers at once. Otherwise the result is
        /// true only if IsWow64Process exists, the call succeeds and it sets the flag.
        /// </summary>
        private static bool Is64BitOperatingSystem()
        {
            if (IntPtr.Size == 8)
            {
                return true; // 64-bit programs run only on 64-bit
            }

            // 32-bit programs run on both 32-bit and 64-bit Windows
            // Detect whether the current process is a 32-bit process 
            // running on a 64-bit system.

            bool isWow64;
            bool methodExists = NativeMethods.MethodExists("kernel32.dll", "IsWow64Process");
            // Short-circuit order matters: the existence check runs first, so the native function
            // is never called when kernel32 does not export it.
            return methodExists && NativeMethods.IsWow64Process(NativeMethods.GetCurrentProcess(), out isWow64) && isWow64;
        }
	
        #endregion

        public static MachineInfo Create()
        {
            return Create(false);
        }

        /// <summary>
        /// With forceUpdate, the shared instance is replaced by a new, unfilled one, so the next
        /// property read collects fresh values; otherwise the first instance ever created is
        /// returned.
        /// </summary>
        public static MachineInfo Create(bool forceUpdate)
        {
            if (forceUpdate || _machineInfo == null)
            {
                _machineInfo = new MachineInfo();
            }

            return _machineInfo;
        }

        /// <summary>
        /// Reading the first property here fills the data if needed. The private-information flag
        /// is checked on every call, so the same instance can produce output with or without
        /// MachineName and CommandLine.
        /// </summary>
        public string ToXml()
        {
            using (StringEncodedWriter writer = new StringEncodedWriter())
            {
                XmlWriter xw = XmlWriter.Create(writer, ClientConstants.DefaultXmlWriterSettings);
                xw.WriteStartDocument();
                xw.WriteStartElement("MachineInfo", XmlNamespace);
                if (InsightManager.Current.Configuration.IncludePrivateInformation)
                {
                    xw.WriteElementString("MachineName", MachineName);
                    xw.WriteElementString("CommandLine", CommandLine);
                }
                xw.WriteElementString("OperatingSystemVersion", OperatingSystemVersion);
                xw.WriteElementString("Architecture", Architecture);
                xw.WriteElementString("ProcessorCount", ProcessorCount);
                xw.WriteElementString("WorkingSetMemoryCount", WorkingSetMemoryCount);
                xw.WriteElementString("ClrVersion", ClrVersion);
                xw.WriteElementString("AppDomainName", AppDomainName);
                xw.WriteElementString("ProcessID", ProcessID);
                xw.WriteElementString("ProcessName", ProcessName);
                xw.WriteElementString("ThreadName", ThreadName);
                xw.WriteElementString("Win32ThreadId", Win32ThreadId);
                xw.WriteEndElement();
                xw.WriteEndDocument();
                xw.Flush();
                xw.Close();

                return writer.ToString();
            }
        }

        public override string ToString()
        {
            // Even this triggers the full collection on a fresh instance.
            return MachineName;
        }

        #region Static Methods

        /// <summary>
        /// Static cache shared by all callers in the AppDomain; it stays null until the first
        /// Create call.
        /// </summary>
        private static MachineInfo _machineInfo;

        #endregion
    }
}
