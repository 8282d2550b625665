using System;
using System.IO;

namespace SavapiNET
{
    /// <summary>
    /// This class is a container for all data which is needed for global intialization of the SAVAPI.
    /// </summary>
    public class SavapiGlobalInitProperties
    {
        /// <summary>
        /// Default API version is 5.3; it is sent on Initialize, but ReloadEngine always sends 0.0.
        /// </summary>
        private uint apiMajorVersion = 5;
        private uint apiMinorVersion = 3;
        /// <summary>
        /// Defaults are copied from Savapi.SavapiSdkBinPath when the object is created; later
        /// changes to that path do not update existing objects.
        /// </summary>
        private string engineDirectoryPath = Savapi.SavapiSdkBinPath;
        private string vdfsDirectoryPath = Savapi.SavapiSdkBinPath;
        private string avllDirectoryPath = Savapi.SavapiSdkBinPath;
        /// <summary>
        /// The key file defaults to HBEDV.KEY in the SDK folder.
        /// </summary>
        private string keyFile = Path.Combine(Savapi.SavapiSdkBinPath, "HBEDV.KEY");

        /// <summary>
        /// The ProductId that was assigned to the product (<code>PI</code>).
        /// </summary>
        public uint ProductId { get; set; }

        /// <summary>
        /// Gets or sets the path of the key file.
        /// </summary>
        public string KeyFileName
        {
            get
            {
                return keyFile;
            }

            set
            {
                keyFile = value;
            }
        }

        /// <summary>
        /// Gets or sets the SavapiSdk API major version for backward compatibility.
        /// </summary>
        public uint ApiMajorVersion
        {
            get
            {
                return apiMajorVersion;
            }

            set
            {
                apiMajorVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets the SavapiSdk API minor version for backward compatibility.
        /// </summary>
        public uint ApiMinorVersion
        {
            get
            {
                return apiMinorVersion;
            }

            set
            {
                apiMinorVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets the path to the directory containing the engine.
        /// </summary>
        public string EngineDirectoryPath
        {
            get
            {
                return engineDirectoryPath;
            }

            set
            {
                engineDirectoryPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the path to the directory containing the VDF files.
        /// </summary>
        public string VdfsDirectoryPath
        {
            get
            {
                return vdfsDirectoryPath;
            }

            set
            {
                vdfsDirectoryPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the path of the avllib.dll.
        /// </summary>
        public string AvDllDirectoryPath
        {
            get
            {
                return avllDirectoryPath;
            }

            set
            {
                avllDirectoryPath = value;
            }
        }

        /// <summary>
        /// Clones this instance by default implementation.
        /// See also <see cref="ICloneable.Clone"/>.
        /// </summary>
        public SavapiGlobalInitProperties Clone()
        {
            // Shallow copy; every field is a value or an immutable string, so the clone shares no
            // mutable state.
            return (SavapiGlobalInitProperties)this.MemberwiseClone();
        }
    }
}
