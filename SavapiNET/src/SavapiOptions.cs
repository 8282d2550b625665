using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SavapiNET
{
    /// <summary>
    /// Contains options that can be set for a <b>Savapi.Scanner</b> instance and are only available for
    /// this Savapi.Scanner instance. These global options cannot be set for a <c>savapi instance</c>.
    /// </summary>
    public class SavapiOptions
    {
        /// <summary>
        /// The scanner object where this object comes from.
        /// </summary>
        private Scanner scanner;

        /// <summary>
        /// Holds the last successfully set string for each option, so Reload can replay them onto a
        /// new native instance.
        /// </summary>
        private readonly Dictionary<Options, string> modifiedOptions;

        /// <summary>
        /// Allows subclasses to instantiate the Savapi.Options class.
        /// </summary>
        internal SavapiOptions()
        {
            this.modifiedOptions  = new Dictionary<Options, string>();
        }

        /// <summary>
        /// Instantiates a <see cref="SavapiOptions"/> object with given <see cref="Scanner"/> for which this properties
        /// will be returned and set. Within the constructor the collection of <see cref="ScannerProperty"/>
        /// objects is initialized for the given scanner.
        /// </summary>
        /// <param name="scanner">The scanner for which the properties shall be set and got.</param>
        internal SavapiOptions(Scanner scanner)
        {
            this.scanner = scanner;
            this.modifiedOptions = new Dictionary<Options, string>();
        }

        /// <summary>
        /// Sets only the options modified
        /// </summary>
        public void Reload()
        {
            // Replays each stored value without taking the scanner lock, so callers must already
            // hold it. It copies the dictionary to a list first because each replay writes back to
            // the dictionary.
            this.modifiedOptions.ToList().ForEach(pair => 
                this.SavapiSetStringNoLock(pair.Key, pair.Value));
        }

        #region scanOptions

        /// <summary>
        /// Gets or sets whether container types (compressed and archives) should also be scanned or not.
        /// </summary>
        public bool ScanArchive
        {
            get
            {
                return this.SavapiGetBool(Options.SAVAPI_OPTION_ARCHIVE_SCAN);
            }

            set
            {
                this.SavapiSetBool(Options.SAVAPI_OPTION_ARCHIVE_SCAN, value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum uncompressed unpacked size of the sum of all (archived) scanned files in kiB (0 = no Limit).
        /// </summary>
        public uint ArchiveMaxSize
        {
            get
            {
                return this.SavapiGetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_SIZE);
            }

            set
            {
                this.SavapiSetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_SIZE, value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum recursion depth for scanning archives (0 = no Limit).
        /// </summary>
        public uint ArchiveMaxRecursion
        {
            get
            {
                return this.SavapiGetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_REC);
            }

            set
            {
                this.SavapiSetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_REC, value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum compression ratio of unpacked to compressed data volume (0 = no Limit).
        /// </summary>
        public uint ArchiveMaxRatio
        {
            get
            {
                return this.SavapiGetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_RATIO);
            }

            set
            {
                this.SavapiSetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_RATIO, value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of files per archive (0 = no Limit) that must not exceed 100000.
        /// </summary>
        public uint ArchiveMaxCount
        {
            get
            {
                return this.SavapiGetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_COUNT);
            }

            set
            {
                this.SavapiSetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_COUNT, value);
            }
        }

        /// <summary>
        /// Gets or sets whether encrypted files are reported
        /// as Detected_EncryptedMIME in the next higher container.
        /// </summary>
        public bool ReportEncryptedMime
        {
            get
            {
                return this.SavapiGetBool(Options.SAVAPI_OPTION_REPORT_ENCRYPTED_MIME);
            }

            set
            {
                this.SavapiSetBool(Options.SAVAPI_OPTION_REPORT_ENCRYPTED_MIME, value);
            }
        }

        /// <summary>
        /// Gets or sets whether an e-mail database should be scanned or not.
        /// </summary>
        public bool MailboxScan
        {
            get
            {
                return this.SavapiGetBool(Options.SAVAPI_OPTION_MAILBOX_SCAN);
            }

            set
            {
                this.SavapiSetBool(Options.SAVAPI_OPTION_MAILBOX_SCAN, value);
            }
        }

        /// <summary>
        /// Gets or sets whether heuristic macro detection is activated or not.
        /// </summary>
        public bool HeuristicMacroDetection
        {
            get
            {
                return this.SavapiGetBool(Options.SAVAPI_OPTION_HEUR_MACRO);
            }

            set
            {
                this.SavapiSetBool(Options.SAVAPI_OPTION_HEUR_MACRO, value);
            }
        }

        /// <summary>
        /// Gets or sets the intensity of the heuristic heuristic detection.
        /// </summary>
        public HeuristicDetectionLevels HeuristicLevel
        {
            get
            {
                // The raw integer is cast without range checks; an unknown native value yields an
                // undefined enum member.
                return (HeuristicDetectionLevels)this.SavapiGetInt(Options.SAVAPI_OPTION_HEUR_LEVEL);
            }
            set
            {
                this.SavapiSetInt(Options.SAVAPI_OPTION_HEUR_LEVEL, (uint)value);
            }
        }

        /// <summary>
        /// Gets or sets the temporary directory, which will be used if the scanner
        /// needs a temporary directory, f.e. for unpacking an archive.
        /// </summary>
        public string TempDirectory
        {
            get
            {
                return this.SavapiGetString(Options.SAVAPI_OPTION_SCAN_TEMP);
            }

            set
            {
                this.SavapiSetString(Options.SAVAPI_OPTION_SCAN_TEMP, value);
            }
        }

        /// <summary>
        /// Gets or sets the time limit in milliseconds for the scan of a specific object.
        /// If this time limit is exceeded Virus Found with Result "SCAN_TIMEOUT".
        /// </summary>
        public uint ScanTimeout
        {
            get
            {
                return this.SavapiGetInt(Options.SAVAPI_OPTION_SCAN_TIMEOUT);
            }

            set
            {
                this.SavapiSetInt(Options.SAVAPI_OPTION_SCAN_TIMEOUT, value);
            }
        }

        /// <summary>
        /// Gets or sets if the repair mechanism shall be used.
        /// Note: It can be configured whether to repair or just delete.
        /// </summary>
        public bool Repair
        {
            get
            {
                return this.SavapiGetBool(Options.SAVAPI_OPTION_REPAIR);
            }

            set
            {
                this.SavapiSetBool(Options.SAVAPI_OPTION_REPAIR, value);
            }
        }

        /// <summary>
        /// Gets or sets the scan mode.
        /// </summary>
        public string ScanMode
        {
            get
            {
                return this.SavapiGetString(Options.SAVAPI_OPTION_SCAN_MODE);
            }

            set
            {
                this.SavapiSetString(Options.SAVAPI_OPTION_SCAN_MODE, value);
            }
        }

        /// <summary>
        /// Gets or sets if the scanning of emails shall be done recursively
        /// e.g. scanning an attachment of an attachment.
        /// </summary>
        public bool MimeScan
        {
            get
            {
                return this.SavapiGetBool(Options.SAVAPI_OPTION_MIME_SCAN);
            }

            set
            {
                this.SavapiSetBool(Options.SAVAPI_OPTION_MIME_SCAN, value);
            }
        }

        /// <summary>
        /// Gets or sets if the scanning for PGP files shall be enabled.
        /// </summary>
        public bool PgpScan
        {
            get
            {
                return this.SavapiGetBool(Options.SAVAPI_OPTION_PGP_SCAN);
            }

            set
            {
                this.SavapiSetBool(Options.SAVAPI_OPTION_PGP_SCAN, value);
            }
        }

        /// <summary>
        /// Gets or sets if the progress of the scanning shall be returned.
        /// </summary>
        public bool ScanProgress
        {
            get
            {
                return this.SavapiGetBool(Options.SAVAPI_OPTION_SCAN_PROGRESS);
            }

            set
            {
                this.SavapiSetBool(Options.SAVAPI_OPTION_SCAN_PROGRESS, value);
            }
        }

        /// <summary>
        /// Gets or sets the time for a complete scan cycle.
        /// (Maximum number of scanned files depends on remaining processing power)
        /// </summary>
        public uint ApcScanTimeout
        {
            get
            {
                return this.SavapiGetInt(Options.SAVAPI_OPTION_APC_SCAN_TIMEOUT);
            }

            set
            {
                this.SavapiSetInt(Options.SAVAPI_OPTION_APC_SCAN_TIMEOUT, value);
            }
        }

        /// <summary>
        /// Reads and sets the FPC option as a 0/1 flag.
        /// </summary>
        public bool Fpc
        {
            get
            {
                return SavapiGetBool(Options.SAVAPI_OPTION_FPC);
            }

            set
            {
                SavapiSetBool(Options.SAVAPI_OPTION_FPC, value);
            }
        }

        /// <summary>
        /// Reads and sets the FPC timeout as an unsigned integer.
        /// </summary>
        public uint FpcTimeout
        {
            get
            {
                return this.SavapiGetInt(Options.SAVAPI_OPTION_FPC_TIMEOUT);
            }

            set
            {
                this.SavapiSetInt(Options.SAVAPI_OPTION_FPC_TIMEOUT, value);
            }
        }

        /// <summary>
        /// activate the Protection Cloud filter by file extensions, if the size is exceeded
        /// </summary>
        public string ApcFileExtensionsPolicy
        {
            get
            {
                return this.SavapiGetString(Options.SAVAPI_OPTION_APC_FILE_EXTENSIONS_POLICY);
            }

            set
            {
                this.SavapiSetString(Options.SAVAPI_OPTION_APC_FILE_EXTENSIONS_POLICY, value);
            }
        }


        #endregion

        #region scanResults

        /// <summary>
        /// Gets the version information of SAVAPI.
        /// </summary>
        public Version SavapiVersion
        {
            get
            {
                string version = this.SavapiGetString(Options.SAVAPI_OPTION_SAVAPI);
                // An empty result, which also signals a failed native read, maps to version 0.0.
                if (String.IsNullOrEmpty(version))
                {
                    return new Version();
                }

                return new Version(version);
            }
        }

        /// <summary>
        /// Gets the version information of the SAVAPI used.
        /// </summary>
        public Version SavapiEngineVersion
        {
            get
            {
                // Unlike SavapiVersion, there is no empty check here, so a failed read makes
                // Version throw.
                return new Version(this.SavapiGetString(Options.SAVAPI_OPTION_AVE_VERSION));
            }
        }

        /// <summary>
        /// Gets version information of the virus definition files used.
        /// </summary>
        public Version VdfVersion
        {
            get
            {
                return new Version(this.SavapiGetString(Options.SAVAPI_OPTION_VDF_VERSION));
            }
        }

        /// <summary>
        /// Gets the savapi process ID.
        /// </summary>
        public string SavapiProcessId
        {
            get
            {
                return this.SavapiGetString(Options.SAVAPI_OPTION_PID);
            }
        }

        /// <summary>
        /// Gets the expiration date of the loaded license key.
        /// </summary>
        public DateTime SavapiExpirationData
        {
            get
            {
                string expire = this.SavapiGetString(Options.SAVAPI_OPTION_EXPIRE);
                // Needs at least eight characters, for example "20301231" becomes 31 Dec 2030.
                // Longer strings still fail ParseExact, and missing values become
                // DateTime.MaxValue.
                if (expire != null && expire.Length >= 8)
                {
                    return DateTime.ParseExact(expire, "yyyyMMdd", CultureInfo.InvariantCulture);
                }

                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Gets the creation date of the malware definition.
        /// </summary>
        public DateTime VdfExpirationData
        {
            get
            {
                // A failed read returns an empty string, which makes ParseExact throw.
                return DateTime.ParseExact(this.SavapiGetString(Options.SAVAPI_OPTION_VDF_DATE), "yyyyMMdd", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Gets the number of signature in the definition files.
        /// </summary>
        public uint VdfNumberOfSignatures
        {
            get
            {
                return this.SavapiGetInt(Options.SAVAPI_OPTION_VDFSIGCOUNT);
            }
        }

        /// <summary>
        /// Gets which engine modules will be initialized after the engine is created or reloaded.
        /// </summary>
        public string SelectableDetect
        {
            get
            {
                return this.SavapiGetString(Options.SAVAPI_OPTION_SELECTABLE_DETECT);
            }
        }

        #endregion

        #region Category Methods

        /// <summary>
        /// Invokes the get string operation of SAVAPI for the specified <see cref="DetectionCategory"/>.
        /// </summary>
        /// <param name="category">The category for which to get the description.</param>
        /// <returns>The description of the <see cref="DetectionCategory"/></returns>
        public string GetDescription(DetectionCategory category)
        {
            return this.SavapiGetString(CategoryToSavapiDescription(category));
        }

        /// <summary>
        /// Enable or disable the specified <see cref="DetectionCategory"/>.
        /// </summary>
        /// <param name="category">The type.</param>
        /// <param name="enable">if set to <c>true</c> enable the specified detect type; otherwise, disable the specified detect type.</param>
        /// <exception cref="SavapiException">If the operation is not successfully.</exception>
        public void EnableCategory(DetectionCategory category, bool enable)
        {
            SavapiSetBool(CategoryToSavapiDetectOption(category), enable);
        }


        /// <summary>
        /// Enables all categories.
        /// </summary>
        /// <exception cref="SavapiException">If the operation is not successfully.</exception>
        public void EnableAllCategories()
        {
            SavapiSetBool(Options.SAVAPI_OPTION_DETECT_ALLTYPES, true);
        }

        /// <summary>
        /// Check if the specified category is enabled or not.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns>
        ///   <b>true</b>if the category is enabled, otherwise <b>false</b>.
        /// </returns>
        /// <exception cref="SavapiException">If the operation is not successfully.</exception>
        public bool IsCategoryEnabled(DetectionCategory category)
        {
            return this.SavapiGetBool(CategoryToSavapiDetectOption(category));
        }

        /// <summary>
        /// Enables the notify mode for the specified <paramref name="category"/>.
        /// </summary>
        /// <param name="category">The notification.</param>
        /// <param name="enable">if set to <b>true</b> for enable; otherwise set to <b>false</b>
        /// to disable the specified <paramref name="category"/>.</param>
        /// <exception cref="SavapiException">If the operation is not successfully.</exception>
        public void EnableNotify(NotifyCategory category, bool enable)
        {
            SavapiSetBool(CategoryToSavapiNotifyCategory(category), enable);
        }

        /// <summary>
        /// Checks if the specified <paramref name="category"/> is enabled or not.
        /// </summary>
        /// <param name="category">The Category </param>
        /// <returns><b>true</b> if enabled, otherwise disabled</returns>
        /// <exception cref="SavapiException">If the operation is not successfully.</exception>
        public bool IsNotifyEnabled(NotifyCategory category)
        {
            return this.SavapiGetBool(CategoryToSavapiNotifyCategory(category));
        }

        /// <summary>
        /// Converts only the categories to corresponding SAVAPI description option.
        /// </summary>
        /// <param name="category">The category</param>
        /// <returns>Corresponding SAVAPI description option for <paramref name="category"/></returns>
        /// <exception cref="ArgumentException">If the detection type is no category.</exception>
        private static Options CategoryToSavapiDescription(DetectionCategory category)
        {
            // Only the listed categories map; any other value throws ArgumentException, with no
            // message.
            switch (category)
            {
                case DetectionCategory.AdvertisingSpy:
                    return Options.SAVAPI_OPTION_DESCR_ADSPY;
                case DetectionCategory.ApplicationOfDubiousOrigin:
                    return Options.SAVAPI_OPTION_DESCR_APPL;
                case DetectionCategory.BackdoorControlSoftware:
                    return Options.SAVAPI_OPTION_DESCR_BDC;
                case DetectionCategory.Dialer:
                    return Options.SAVAPI_OPTION_DESCR_DIAL;
                case DetectionCategory.Game:
                    return Options.SAVAPI_OPTION_DESCR_GAME;
                case DetectionCategory.HiddenExtension:
                    return Options.SAVAPI_OPTION_DESCR_HIDDENEXT;
                case DetectionCategory.JokeProgram:
                    return Options.SAVAPI_OPTION_DESCR_JOKE;
                case DetectionCategory.Compression:
                    return Options.SAVAPI_OPTION_DESCR_PCK;
                case DetectionCategory.Phishing:
                    return Options.SAVAPI_OPTION_DESCR_PHISH;
                case DetectionCategory.SecurityViolation:
                    return Options.SAVAPI_OPTION_DESCR_SPR;
                case DetectionCategory.Adwertisement:
                    return Options.SAVAPI_OPTION_DESCR_ADWARE;
                case DetectionCategory.PotentialFraudulentSoftware:
                    return Options.SAVAPI_OPTION_DESCR_PFS;
                case DetectionCategory.PotentialUnwantedApplication:
                    return Options.SAVAPI_OPTION_DESCR_PUA;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Converts only the categories to corresponding SAVAPI detect option.
        /// </summary>
        /// <param name="category">The detection type.</param>
        /// <returns>Corresponding SAVAPI detect option for <paramref name="category"/></returns>
        /// <exception cref="ArgumentException">If the detection type is no category.</exception>
        private static Options CategoryToSavapiDetectOption(DetectionCategory category)
        {
            switch (category)
            {
                case DetectionCategory.AdvertisingSpy:
                    return Options.SAVAPI_OPTION_DETECT_ADSPY;
                case DetectionCategory.ApplicationOfDubiousOrigin:
                    return Options.SAVAPI_OPTION_DETECT_APPL;
                case DetectionCategory.BackdoorControlSoftware:
                    return Options.SAVAPI_OPTION_DETECT_BDC;
                case DetectionCategory.Dialer:
                    return Options.SAVAPI_OPTION_DETECT_DIAL;
                case DetectionCategory.Game:
                    return Options.SAVAPI_OPTION_DETECT_GAME;
                case DetectionCategory.HiddenExtension:
                    return Options.SAVAPI_OPTION_DETECT_HIDDENEXT;
                case DetectionCategory.JokeProgram:
                    return Options.SAVAPI_OPTION_DETECT_JOKE;
                case DetectionCategory.Compression:
                    return Options.SAVAPI_OPTION_DETECT_PCK;
                case DetectionCategory.Phishing:
                    return Options.SAVAPI_OPTION_DETECT_PHISH;
                case DetectionCategory.SecurityViolation:
                    return Options.SAVAPI_OPTION_DETECT_SPR;
                case DetectionCategory.Adwertisement:
                    return Options.SAVAPI_OPTION_DETECT_ADWARE;
                case DetectionCategory.PotentialFraudulentSoftware:
                    return Options.SAVAPI_OPTION_DETECT_PFS;
                case DetectionCategory.PotentialUnwantedApplication:
                    return Options.SAVAPI_OPTION_DETECT_PUA;
                default:
                    throw new ArgumentException();
            }
        }


        /// <summary>
        /// Converts only the categories to corresponding SAVAPI notify option.
        /// </summary>
        /// <param name="category">The detection type.</param>
        /// <returns>Corresponding SAVAPI notify option for <paramref name="category"/></returns>
        /// <exception cref="ArgumentException">If the detection type is no category.</exception>
        private static Options CategoryToSavapiNotifyCategory(NotifyCategory category)
        {
            // Only these four notify categories are supported; anything else throws.
            switch (category)
            {
                case NotifyCategory.Repair:
                    return Options.SAVAPI_OPTION_NOTIFY_REPAIR;
                case NotifyCategory.Office:
                    return Options.SAVAPI_OPTION_NOTIFY_OFFICE;
                case NotifyCategory.OfficeMacro:
                    return Options.SAVAPI_OPTION_NOTIFY_OFFICE_MACRO;
                case NotifyCategory.AlertUrl:
                    return Options.SAVAPI_OPTION_NOTIFY_ALERTURL;
                default:
                    throw new ArgumentException();
            }
        }

        #endregion

        /// <summary>
        /// Calls the same named method of SAVAPI with given option. Locks the current <see cref="SavapiOptions"/> object to
        /// prevent concurrent method calls. <br/>
        /// A default size (32) of the <see cref="StringBuilder"/> is given, and when the BufferTooSmal is thrown the method
        /// calls the method again with an updated capacity.
        /// </summary>
        /// <param name="option">The option, which shall be used to set the string.</param>
        /// <returns>The string set for the given option.</returns>
        /// <exception cref="SavapiException">If the method <b>references</b> or <b>get_string</b> returns status != Success.</exception>
        internal string SavapiGetString(Options option)
        {
            return SavapiGetString(option, 32);
        }

        /// <summary>
        /// Calls the same named method of SAVAPI with given option. Locks the current <see cref="SavapiOptions"/> object to
        /// prevent concurrent method calls. <br/>
        /// A default size (32) of the <see cref="StringBuilder"/> is given, and when the BufferTooSmal is thrown the method
        /// calls the method again with an updated capacity.
        /// </summary>
        /// <param name="option">The option, which shall be used to set the string.</param>
        /// <returns>The string set for the given option.</returns>
        /// <exception cref="SavapiException">If the method <b>references</b> or <b>get_string</b> returns status != Success.</exception>
        internal virtual string SavapiGetString(Options option, uint initialBufferSize)
        {
            uint length = initialBufferSize;
            // Capacity starts at 32 characters; the native side reports the needed length in
            // length when the buffer is too small.
            StringBuilder buffer = new StringBuilder((int)initialBufferSize);
            Status status;
            
            try
            {
                // Lock is taken inside try, so Release in finally runs even if taking the lock
                // itself failed.
                this.scanner.Lock();
                status = NativeMethods.SAVAPI_get(this.scanner.GetSavapiInstance(), option, buffer, ref length);

                // Retries once only, with the size the native side reported; a second
                // BufferTooSmall falls through as a failure.
                if (status == Status.BufferTooSmall)
                {
                    buffer.Capacity = (int)length;
                    status = NativeMethods.SAVAPI_get(this.scanner.GetSavapiInstance(), option, buffer, ref length);
                }
            }
            finally
            {
                this.scanner.Release();
            }

            // Every failure becomes an empty string instead of an exception, so callers cannot
            // tell a failure from a truly empty value.
            if (status != Status.Success)
            {
                return String.Empty;
            }

            return buffer.ToString();
        }

        /// <summary>
        /// Gets the value of the given option as bool,
        /// supported SAVAPI values are 0 and 1
        /// </summary>
        /// <param name="option">The option.</param>
        /// <returns>true or false</returns>
        /// <exception cref="SavapiException">If the method returns <see cref="System.String.Empty"/>.</exception>
        private bool SavapiGetBool(Options option)
        {
            string value = this.SavapiGetString(option);
            if (String.IsNullOrEmpty(value))
            {
                // Empty means the read failed or the option was empty; this throws a plain
                // Exception, not SavapiException.
                throw new Exception();
            }

            // Only "1" means true; any other non-empty text is false.
            return value == "1";
        }

        /// <summary>
        /// Calls the same named method of SAVAPI with given option. The returned string value will be converted to an integer.
        /// Locks the current <see cref="Savapi"/> object to prevent concurrent method calls.
        /// </summary>
        /// <param name="option">The option, which shall be used to set the string.</param>
        /// <returns>The integer set for the given option.</returns>
        /// <exception cref="SavapiException">If the method returns <see cref="System.String.Empty"/>.</exception>
        private uint SavapiGetInt(Options option)
        {
            string value = this.SavapiGetString(option);
            if (String.IsNullOrEmpty(value))
            {
                throw new Exception();
            }

            // Throws FormatException for non-numeric text and OverflowException above
            // uint.MaxValue.
            return System.Convert.ToUInt32(value);
        }

        /// <summary>
        /// Calls the same named method of SAVAPI with given option-value pair. Locks the current
        /// <see cref="SavapiOptions"/> object to prevent concurrent method calls.
        /// </summary>
        /// <param name="option">The option, which shall be used to set the string.</param>
        /// <param name="value">The string to set.</param>
        /// <exception cref="SavapiException">If the method <b>references</b> or <b>get_string</b> returns status != Success.</exception>
        internal virtual void SavapiSetString(Options option, string value)
        {
            try
            {
                this.scanner.Lock();
                // Checked and stored under the lock, which also guards the stored options; a Busy
                // status passes and the value is still stored as modified.
                this.SavapiSetStringNoLock(option, value);
            }
            finally
            {
                this.scanner.Release();
            }
        }

        /// <summary>
        /// Calls the same named method of SAVAPI with given option-value pair without lock and again after call.
        /// </summary>
        /// <param name="option">The option, which shall be used to set the string.</param>
        /// <param name="value">The string to set.</param>
        /// <exception cref="SavapiException">If the status is different from Success.</exception>
        internal virtual void SavapiSetStringNoLock(Options option, string value)
        {
            // Caller must hold the scanner lock; this method does not take it. The value is stored
            // only after CheckResult, so a rejected value is never replayed by Reload.
            Savapi.CheckResult(NativeMethods.SAVAPI_set(this.scanner.GetSavapiInstance(), option, value));
            SaveAsModifiedOption(option, value);
        }

        private void SaveAsModifiedOption(Options option, string value)
        {
            this.modifiedOptions[option] = value;
        }

        /// <summary>
        /// Sets the given boolean value as string for the given option. The value must be support by the <c>savapi</c>.
        /// </summary>
        /// <param name="option">The option, which shall be used to set the string.</param>
        /// <param name="value">The string to set.</param>
        /// <exception cref="SavapiException">If the method <b>references</b> or <b>get_string</b> returns status != Success.</exception>
        private void SavapiSetBool(Options option, bool value)
        {
            this.SavapiSetString(option, value ? "1" : "0");
        }

        /// <summary>
        /// Calls the same named method of SAVAPI with given option-value pair as integer.
        /// </summary>
        /// <param name="option">The option, which shall be used to set the string.</param>
        /// <param name="value">The string to set.</param>
        /// <exception cref="SavapiException">If the method <b>references</b> or <b>get_string</b> returns status != Success.</exception>
        private void SavapiSetInt(Options option, uint value)
        {
            this.SavapiSetString(option, System.Convert.ToString(value));
        }
    }
}
