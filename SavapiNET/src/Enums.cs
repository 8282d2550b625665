namespace SavapiNET
{
    /// <summary>
    /// The levels of the SDK's log messages, in ascending order: a level set with
    /// <see cref="Savapi.LogLevel"/> lets through messages of that level or higher.
    /// </summary>
    public enum LoggingLevel
    {
        Debug = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
    }

    /// <summary>
    /// Defines if the Protection Cloud is initialized.
    /// </summary>
    public enum ProtectionCloud
    {
        Disabled = 0,
        Enabled = 1,
    }

    /// <summary>
    /// Defines if the OnAccess-Scanner is initialized.
    /// </summary>
    public enum OnAccessScan
    {
        Disabled = 0,
        Enabled = 1,
    }

    /// <summary>
    /// Defines how the application is handled at reloading of the scan engine.
    /// </summary>
    public enum EngineReloadHandling
    {
        /// <summary>The scanners are released and reinitialized by SAVAPI.NET.</summary>
        Automatic = 0,
    }

    /// <summary>
    /// The steps of an engine reload, raised through <see cref="Savapi.EngineReloaded"/>
    /// and to every <see cref="Scanner"/>.
    /// </summary>
    public enum ReloadEvent
    {
        ReloadStarted = 0,
        SignalReloadDone = 1,
        ReleaseScannerForEngineReload = 2,
        ReinitializeScanner = 3,
    }

    /// <summary>
    /// The scan mode of the Protection Cloud.
    /// </summary>
    public enum ApcScanMode
    {
        ModeFull = 0,
    }

    /// <summary>
    /// The stage of the Protection Cloud scan of a file; the APC_SCAN callback is raised once for each.
    /// </summary>
    public enum ApcScanStage
    {
        Lookup = 0,
        Upload = 1,
        Analysis = 2,
    }

    /// <summary>
    /// The answer of an APC handler to the SDK.
    /// </summary>
    public enum ApcScanResult
    {
        /// <summary>Go on with the next stage.</summary>
        Continue = 0,

        /// <summary>End the Protection Cloud scan; the local scan decides.</summary>
        Stop = 1,

        /// <summary>The information given to <see cref="ApcScanData.SetReportInfo"/> is the file's result.</summary>
        Report = 2,
    }

    /// <summary>
    /// The types of callbacks a <see cref="Scanner"/> receives from the SDK.
    /// </summary>
    public enum CallbackTypes
    {
        FileStatus = 0,
        ErrorReport = 1,
        ApcScan = 2,
    }

    /// <summary>
    /// The severity of an ERROR_REPORT callback.
    /// </summary>
    public enum ErrorLevel
    {
        Error = 0,
        Warning = 1,
        Info = 2,
    }

    /// <summary>
    /// The codes of an ERROR_REPORT callback with <see cref="ErrorLevel.Warning"/>.
    /// </summary>
    public enum ScanWarnings
    {
        /// <summary>The scan of the file took longer than <see cref="SavapiOptions.ScanTimeout"/>.</summary>
        ScanTimeout = 1,
    }

    /// <summary>
    /// The codes of an ERROR_REPORT callback with <see cref="ErrorLevel.Info"/>.
    /// </summary>
    public enum ScanInfo
    {
        /// <summary>The file is empty.</summary>
        EmptyFile = 1,
    }

    /// <summary>
    /// The intensity of the heuristic detection.
    /// </summary>
    public enum HeuristicDetectionLevels
    {
        Off = 0,
        Low = 1,
        Medium = 2,
        High = 3,
    }

    /// <summary>
    /// The detection categories that can be enabled on a <see cref="Scanner"/>.
    /// </summary>
    public enum DetectionCategory
    {
        AdvertisingSpy,
        ApplicationOfDubiousOrigin,
        BackdoorControlSoftware,
        Dialer,
        Game,
        HiddenExtension,
        JokeProgram,
        Compression,
        Phishing,
        SecurityViolation,
        Adwertisement,
        PotentialFraudulentSoftware,
        PotentialUnwantedApplication,
    }

    /// <summary>
    /// The notify categories that can be enabled on a <see cref="Scanner"/>.
    /// </summary>
    public enum NotifyCategory
    {
        Repair,
        Office,
        OfficeMacro,
        AlertUrl,
    }
}
