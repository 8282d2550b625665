namespace SavapiNET
{
    /// <summary>
    /// Provides useful and more abstract configuration to the global options that are applied
    /// to the whole SDK and not only to single scanning engines. In this way global options can
    /// be edited e.g. for on demand or on access scanners.
    /// </summary>
    public class SavapiGlobalOptions
    {
        /// <summary>
        /// FORMAT: extension1|ex|extension3, e.g. asp|bat|cmd|crt|dll|hlp|htm|html|ini|js|rtf|sys|vb|vbs|wmf|rm|avi|doc|xls|gif|png|exe|vba|vsd|vxd|wbk
        /// </summary>
        public string OnAccessExtensionsList
        {
            set
            {
                // A global option applies to the whole SDK; CheckResult throws if the SDK rejects
                // the value.
                Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_OA_EXTENSIONS_LIST, value));
            }
        }

        /// <summary>
        /// Format: without enclosing characters (quotation marks, parentheses, and so on),
        /// separate multiple entries with the pipe character ( | ). Wild card characters
        /// (*.txt) are not supported. You must list any file that matches the filter in other
        /// options (for example, the extensions list) to have it excepted.
        /// </summary>
        public string OnAccessExceptedFiles
        {
            set
            {
                Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_OA_EXCEPTED_FILES, value));
            }
        }

        /// <summary>
        /// Format: without enclosing characters (quotation marks, parentheses, and so on),
        /// separate multiple entries with the pipe character ( | ). You must enter a fully
        /// qualified path and executable name; wild card characters (*) are not supported.
        ///
        /// e.g.
        /// C:\Program Files\AccessExcepted.exe|C:\Program Files\AccessExcluded.exe|C:\Program Files\AccessExpted.exe
        /// </summary>
        public string OnAccessExceptedProcesses
        {
            set
            {
                Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_OA_EXCEPTED_PROCESSES, value));
            }
        }

        /// <summary>
        /// Enable or disable scanning of files when changes were made inside of files.
        /// </summary>
        public bool OnAccessScanAtFileChanges
        {
            set
            {
                // The SDK takes option values as strings, so booleans are sent as "1" or "0".
                Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_OA_SCAN_AT_FILE_CHANGES, value ? "1" : "0"));
            }
        }

        /// <summary>
        /// Enable or disable scanning of network paths when scanner should
        /// watch the hard drive.
        /// </summary>
        public bool OnAccessScanNetworkDrives
        {
            set
            {
                Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_OA_SCAN_NETWORK_DRIVES, value ? "1" : "0"));
            }
        }

        /// <summary>
        /// Enable or disable caching when scanner monitors built-in network
        /// resources.
        /// </summary>
        public bool OnAccessCacheScanNetworkDrives
        {
            set
            {
                Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_OA_CACHE_SCAN_NETWORK_DRIVES, value ? "1" : "0"));
            }
        }

        /// <summary>
        /// Sets the timeout for a single scan. If the scanner can't complete
        /// the scan within the timeout period due to excessive CPU utilization or extreme
        /// file sizes, the file is handled according to the infection action.
        /// </summary>
        public uint OnAccessScanTimeout
        {
            set
            {
                // The number is sent in its decimal string form.
                Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_OA_SCAN_TIMEOUT, value.ToString()));
            }
        }

        /// <summary>
        /// Sets the timeout the SDK waits before retrying acquiring a lock on the
        /// object to scan. It only takes effect when the file is actually locked. This is a
        /// global false positive control option because both ODS and OAS use the option.
        /// </summary>
        public uint FpcBlackoutTimeout
        {
            set
            {
                Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_FPC_BLACKOUT_TIMEOUT, value.ToString()));
            }
        }

        /// <summary>
        /// Sets the number of times that the SDK tries to lock the file to
        /// scan it. The SDK waits after each try, the number of
        /// milliseconds set by the blackout timeout. This is a global false positive control
        /// option because both ODS and OAS use the option.
        /// </summary>
        public uint FpcBlackoutRetries
        {
            set
            {
                Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_FPC_BLACKOUT_RETRIES, value.ToString()));
            }
        }
    }
}
