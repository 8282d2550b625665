namespace SavapiNET
{
    /// <summary>
    /// The status codes returned by the SAVAPI functions.
    /// </summary>
    public enum Status
    {
        /// <summary>The operation succeeded.</summary>
        Success = 0,

        /// <summary>The SDK is busy; <see cref="Savapi.CheckResult"/> lets it pass.</summary>
        Busy = 1,

        /// <summary>The buffer given is too small; the needed length is returned.</summary>
        BufferTooSmall = 2,

        /// <summary>A parameter is missing or is not a valid handle.</summary>
        InvalidParameter = 3,

        /// <summary>The SDK (or the part called) is not initialized.</summary>
        NotInitialized = 4,

        /// <summary>The SDK (or the part called) is already initialized.</summary>
        AlreadyInitialized = 5,

        /// <summary>The engine directory does not exist.</summary>
        EngineNotFound = 6,

        /// <summary>The VDF directory holds no <c>aevdf.dat</c>, or a file it lists is missing.</summary>
        VdfNotFound = 7,

        /// <summary>The option id is not known.</summary>
        UnknownOption = 8,

        /// <summary>The value does not fit the option.</summary>
        InvalidValue = 9,

        /// <summary>The option can only be read.</summary>
        ReadOnlyOption = 10,

        /// <summary>The SDK has no value for the option.</summary>
        NotAvailable = 11,

        /// <summary>A file could not be opened.</summary>
        FileOpenFailed = 12,

        /// <summary>A file could not be written.</summary>
        WriteFailed = 13,

        /// <summary>The call is not allowed in the current state (e.g. OnAccess start before its scanners exist).</summary>
        InvalidState = 14,
    }
}
