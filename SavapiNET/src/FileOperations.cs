using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SavapiNET
{
    /// <summary>
    /// Provides the SDK's file operations (FOPS) as an alternative to
    /// Windows API equivalents.
    /// </summary>
    class FileOperations
    {
        /// <summary>
        /// Contains the SDK's file operations as data structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class FileOperationsData
        {
            /// <summary>
            /// SDK function for opening a file. Works equals "fopen".
            /// </summary>
            internal FopsOpenDelegate Open;

            /// <summary>
            /// SDK function for closing a file. Works equals "fclose".
            /// </summary>
            internal FopsCloseDelegate Close;

            /// <summary>
            /// SDK function for reading a file. Works equals "fread".
            /// </summary>
            internal FopsReadDelegate Read;

            /// <summary>
            /// SDK function for writing to a file. Works equals "fwrite".
            /// </summary>
            internal FopsWriteDelegate Write;

            /// <summary>
            /// SDK function for obtaining the file pointer position. Works equals "ftell".
            /// </summary>
            internal FopsTellDelegate Tell;

            /// <summary>
            /// SDK function for setting the file pointer position. Works equals "fseek".
            /// </summary>
            internal FopsSeekDelegate Seek;

            /// <summary>
            /// SDK function for fetching the file attributes. Works equals "GetFileAttributes".
            /// </summary>
            internal FopsGetFileAttrDelegate GetFileAttr;

            /// <summary>
            /// SDK function for setting the file attributes. Works equals "SetFileAttributes".
            /// </summary>
            internal FopsSetFileAttrDelegate SetFileAttr;

            /// <summary>
            /// SDK function for getting the file size. Works equals "GetFileSize".
            /// </summary>
            internal FopsGetFileSizeDelegate GetFileSize;

            /// <summary>
            /// SDK function for deleting a file. Works equals "unlink".
            /// </summary>
            internal FopsUnlinkDelegate Unlink;

            /// <summary>
            /// SDK function for renaming a file. Works equals "MoveFile".
            /// </summary>
            internal FopsRenameDelegate Rename;

            /// <summary>
            /// SDK function to test accessibility of the file. Works equals "_access".
            /// </summary>
            internal FopsAccessDelegate Access;

            /// <summary>
            /// SDK function to allocate memory. Works equals "GlobalAlloc".
            /// </summary>
            internal FopsMallocDelegate Malloc;

            /// <summary>
            /// SDK function to discard previously allocated memory. Works equals "GlobalFree".
            /// </summary>
            internal FopsFreeDelegate Free;

            /// <summary>
            /// SDK function to get a new string from file stream. Works equals "fgets".
            /// </summary>
            internal FopsGetsDelegate Gets;

            /// <summary>
            /// SDK function to put a string to a file stream. Works equals "fputs".
            /// </summary>
            internal FopsPutsDelegate Puts;

            /// <summary>
            /// SDK function to read character from stream and return as integer. Works equals "getc".
            /// </summary>
            internal FopsGetcDelegate Getc;

            /// <summary>
            /// SDK function to output character. Works equals "fputc".
            /// </summary>
            internal FopsPutcDelegate Putc;

            /// <summary>
            /// SDK function to output character back to stream. Works equals "ungetc".
            /// </summary>
            internal FopsUngetcDelegate Ungetc;

            /// <summary>
            /// SDK function to write output buffer contents to file. Works equals "fflush".
            /// </summary>
            internal FopsFlushDelegate Flush;

            /// <summary>
            /// SDK function to retrieve last error. Works equals "GetLastError".
            /// </summary>
            internal FopsGetLastErrorDelegate GetLastError;
        }

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="amode"></param>
        /// <param name="fileContext"></param>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsAccessDelegate(IntPtr fileName, int amode, IntPtr fileContext, IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsCloseDelegate(ref IntPtr handle, IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsFlushDelegate(IntPtr handle, IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="ptr"></param>
        /// <param name="fopsContext"></param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void FopsFreeDelegate(IntPtr ptr, IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="attr"></param>
        /// <param name="fileContext"></param>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsGetFileAttrDelegate(IntPtr fileName, ref int attr, IntPtr fileContext, IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="fsize"></param>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsGetFileSizeDelegate(IntPtr handle, ref long fsize, IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsGetLastErrorDelegate(IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsGetcDelegate(IntPtr handle, IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="str"></param>
        /// <param name="num"></param>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate IntPtr FopsGetsDelegate(IntPtr handle,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder str, int num, IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="size"></param>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate IntPtr FopsMallocDelegate(ulong size, IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="fileName"></param>
        /// <param name="mode"></param>
        /// <param name="fileContext"></param>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsOpenDelegate(ref IntPtr handle, IntPtr fileName, int mode, IntPtr fileContext, IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="character"></param>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsPutcDelegate(IntPtr handle, int character, IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="str"></param>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsPutsDelegate(IntPtr handle, [In, MarshalAs(UnmanagedType.LPStr)] string str, IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="buffer"></param>
        /// <param name="count"></param>
        /// <param name="nread"></param>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsReadDelegate(IntPtr handle, [Out] byte[] buffer, ulong count, ref ulong nread, IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="oldname"></param>
        /// <param name="newname"></param>
        /// <param name="fileContext"></param>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsRenameDelegate(IntPtr oldname, IntPtr newname, IntPtr fileContext, IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="offset"></param>
        /// <param name="wherefrom"></param>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsSeekDelegate(IntPtr handle, long offset, int wherefrom, IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="attr"></param>
        /// <param name="fileContext"></param>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsSetFileAttrDelegate(IntPtr fileName, int attr, IntPtr fileContext, IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="curpos"></param>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsTellDelegate(IntPtr handle, ref long curpos, IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="character"></param>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsUngetcDelegate(IntPtr handle, int character, IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileContext"></param>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsUnlinkDelegate(IntPtr fileName, IntPtr fileContext, IntPtr fopsContext);

        /// <summary>
        /// Function declaration that defines which parameters must be present in the SDK function.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="buffer"></param>
        /// <param name="count"></param>
        /// <param name="nwritten"></param>
        /// <param name="fopsContext"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsWriteDelegate(IntPtr handle, IntPtr buffer, ulong count, ref ulong nwritten, IntPtr fopsContext);

        /// <summary>
        /// Handles the SDK's file operations.
        /// </summary>
        private FileOperationsData fopsData;

        /// <summary>
        /// Contains the FOPS context that is passed to every file operation.
        /// </summary>
        public IntPtr FopsContext { get; set; }

        /// <summary>
        /// Contains a file stream pointer that is used to access files.
        /// </summary>
        public IntPtr FopsHandle { get; set; }

        /// <summary>
        /// Initializes the file operations of the SDK.
        /// </summary>
        /// <param name="savapiInstance">A pointer to the SAVAPI instance</param>
        public FileOperations(IntPtr savapiInstance)
        {
            // These start at zero and are filled by SAVAPI_get_fops; CheckResult throws on a
            // failed status, so fopsData is never built from an unset pointer.
            IntPtr fopsDataPointer = IntPtr.Zero;
            IntPtr fopsContextPointer = IntPtr.Zero;

            //Obtain pointers to the file operations struct and its context
            Savapi.CheckResult(NativeMethods.SAVAPI_get_fops(savapiInstance, ref fopsDataPointer, ref fopsContextPointer));

            //Instantiate the data class
            this.fopsData = (FileOperationsData)Marshal.PtrToStructure(fopsDataPointer, typeof(FileOperationsData));
            // The context from the SDK is stored here, but the three-argument constructor replaces
            // it with the one supplied by a callback.
            this.FopsContext = fopsContextPointer;
        }

        /// <summary>
        /// Initializes the file operations of the SDK.
        ///
        /// It takes an FOPS handle and a FOPS context. These can be delivered by
        /// SDK callbacks (e.g. SAPI_ApcScan).
        /// </summary>
        /// <param name="savapiInstance">A pointer to the SAVAPI instance</param>
        /// <param name="fopsHandle">A pointer to the FOPS file handle</param>
        /// <param name="fopsContext">A pointer to the FOPS context</param>
        public FileOperations(IntPtr savapiInstance, IntPtr fopsHandle, IntPtr fopsContext)
            : this(savapiInstance)
        {
            // Set after the base constructor runs, so the callback's handle and context take
            // precedence over the values fetched from the instance.
            this.FopsHandle = fopsHandle;
            this.FopsContext = fopsContext;
        }

        /// <summary>
        /// Opens the file using the SDK's file operations. Works equals "fopen".
        /// </summary>
        /// <param name="fileName">The path to the file</param>
        /// <param name="mode">The file mode (read, write or read and write)</param>
        /// <param name="fileContext">A pointer to the file context</param>
        /// <returns>The result code of the SDK</returns>
        public int Open(IntPtr fileName, int mode, IntPtr fileContext)
        {
            // A property cannot be passed by ref, so the handle goes through a local and is
            // written back after the native call.
            IntPtr fopsHandle = this.FopsHandle;

            //Call the SDK to open file
            int result = this.fopsData.Open(ref fopsHandle, fileName, mode, fileContext, this.FopsContext);
            // The SDK writes the new file handle through the ref parameter; storing it lets Read,
            // Seek and Close work on the opened file.
            this.FopsHandle = fopsHandle;

            //Return result
            return result;
        }

        /// <summary>
        /// Closes the file using the SDK's file operations. Works equals "fclose".
        /// </summary>
        /// <returns>The result code of the SDK</returns>
        public int Close()
        {
            // Close can change or clear the handle through the ref parameter, so it is copied out
            // and written back the same way as in Open.
            IntPtr fopsHandle = this.FopsHandle;

            //Call the SDK to close file
            int result = this.fopsData.Close(ref fopsHandle, this.FopsContext);
            // Whatever handle the SDK leaves after closing is kept, so later calls see the closed
            // state.
            this.FopsHandle = fopsHandle;

            //Return result
            return result;
        }

        /// <summary>
        /// Reads the file using the SDK's file operations. Works equals "fread".
        /// </summary>
        /// <param name="buffer">The buffer to be read to</param>
        /// <param name="count">The maximum of bytes to be read</param>
        /// <param name="nread">The amount of bytes that were read</param>
        /// <returns>The result code of the SDK</returns>
        public int Read(byte[] buffer, ulong count, ref ulong nread)
        {
            // The buffer must hold at least count bytes; nread reports how many the SDK actually
            // filled, which can be fewer at end of file.
            return this.fopsData.Read(this.FopsHandle, buffer, count, ref nread, this.FopsContext);
        }

        /// <summary>
        /// Writes to the file using the SDK's file operations. Works equals "fwrite".
        /// </summary>
        /// <param name="buffer">That buffer that contains the data to be written</param>
        /// <param name="count">The maximum of bytes to be written</param>
        /// <param name="nwritten">The amount of bytes that were written</param>
        /// <returns>The result code of the SDK</returns>
        public int Write(IntPtr buffer, ulong count, ref ulong nwritten)
        {
            // buffer is native memory, for example from Malloc, and must hold at least count
            // bytes.
            return this.fopsData.Write(this.FopsHandle, buffer, count, ref nwritten, this.FopsContext);
        }

        /// <summary>
        /// Obtains the current file pointer position using the SDK's file operations.
        /// Works equals "ftell".
        /// </summary>
        /// <param name="curpos">A variable pointer to the current position</param>
        /// <returns>The result code of the SDK</returns>
        public int Tell(ref long curpos)
        {
            // Acts on the current FopsHandle, so a file must be open first.
            return this.fopsData.Tell(this.FopsHandle, ref curpos, this.FopsContext);
        }

        /// <summary>
        /// Sets the file pointer using the SDK's file operations. Works equals "fseek".
        /// </summary>
        /// <param name="offset">The offset where the pointer should point in the file</param>
        /// <param name="wherefrom">The start point of the pointer (begin, end or current position)</param>
        /// <returns>The result code of the SDK</returns>
        public int Seek(long offset, int wherefrom)
        {
            // wherefrom follows the fseek origins: start, current position or end.
            return this.fopsData.Seek(this.FopsHandle, offset, wherefrom, this.FopsContext);
        }

        /// <summary>
        /// Reads the file attributes of a file using the SDK's file operations. Works equals "GetFileAttributes".
        /// </summary>
        /// <param name="fileName">A pointer to the file name</param>
        /// <param name="attr">The attribute variable that is supposed to contain new attributes</param>
        /// <param name="fileContext">A pointer to the file context</param>
        /// <returns>The result code of the SDK</returns>
        public int GetFileAttr(IntPtr fileName, ref int attr, IntPtr fileContext)
        {
            // The SDK writes the attributes through attr; the value is only meaningful when the
            // result code reports success.
            return this.fopsData.GetFileAttr(fileName, ref attr, fileContext, this.FopsContext);
        }

        /// <summary>
        /// Sets the file attributes of a file using the SDK's file operations. Works equals "SetFileAttributes".
        /// </summary>
        /// <param name="fileName">A pointer to the file name</param>
        /// <param name="attr">The attribute, i.e. read only, normal, hidden, etc.</param>
        /// <param name="fileContext">A pointer to the file context</param>
        /// <returns>The result code of the SDK</returns>
        public int SetFileAttr(IntPtr fileName, int attr, IntPtr fileContext)
        {
            return this.fopsData.SetFileAttr(fileName, attr, fileContext, this.FopsContext);
        }

        /// <summary>
        /// Obtains the size of an opened file using the SDK's file operations.
        /// Works equals "GetFileSize".
        /// </summary>
        /// <param name="fsize">A pointer to the file size</param>
        /// <returns>The result code of the SDK</returns>
        public int GetFileSize(ref long fsize)
        {
            // Unlike GetFileAttr, this works on the open handle rather than a file name.
            return this.fopsData.GetFileSize(this.FopsHandle, ref fsize, this.FopsContext);
        }

        /// <summary>
        /// Deletes a file using the SDK's file operations. Works equals "unlink".
        /// </summary>
        /// <param name="fileName">A pointer to the file name</param>
        /// <param name="fileContext">A pointer to the file context</param>
        /// <returns>The result code of the SDK</returns>
        public int Unlink(IntPtr fileName, IntPtr fileContext)
        {
            return this.fopsData.Unlink(fileName, fileContext, this.FopsContext);
        }

        /// <summary>
        /// Renames a file using the SDK's file operations. Works equals "MoveFile".
        /// </summary>
        /// <param name="oldname">A pointer to the old file name</param>
        /// <param name="newname">A pointer to the new file name</param>
        /// <param name="fileContext">A pointer to the file context</param>
        /// <returns>The result code of the SDK</returns>
        public int Rename(IntPtr oldname, IntPtr newname, IntPtr fileContext)
        {
            return this.fopsData.Rename(oldname, newname, fileContext, this.FopsContext);
        }

        /// <summary>
        /// Checks a file for accessibility using the SDK's file operations. Works equals "_access".
        /// </summary>
        /// <param name="fileName">A pointer to the file name</param>
        /// <param name="amode">The mode to tests for (e.g. 02 to "check write permission")</param>
        /// <param name="fileContext">A pointer to the file context</param>
        /// <returns>The result code of the SDK</returns>
        public int Access(IntPtr fileName, int amode, IntPtr fileContext)
        {
            return this.fopsData.Access(fileName, amode, fileContext, this.FopsContext);
        }

        #region Memory operations

        /// <summary>
        /// Allocates memory using the SDK's file operations. Works equals "GlobalAlloc".
        /// </summary>
        /// <param name="size">The size of the memory area to be allocated</param>
        /// <returns>A pointer to the memory area</returns>
        public IntPtr Malloc(ulong size)
        {
            // Memory from here belongs to the SDK's allocator and must be released with Free, not
            // with Marshal.FreeHGlobal.
            return this.fopsData.Malloc(size, this.FopsContext);
        }

        /// <summary>
        /// Frees a previously allocated memory area using the SDK's file operations.
        /// Works equals "GlobalFree".
        /// </summary>
        /// <param name="ptr">A pointer to the memory area</param>
        public void Free(IntPtr ptr)
        {
            // Only pass pointers returned by Malloc on the same file operations.
            this.fopsData.Free(ptr, this.FopsContext);
        }

        #endregion

        #region Streams

        /// <summary>
        /// Gets a new string from a file using the SDK's file operations. Works equals "fgets".
        /// </summary>
        /// <param name="str">The text the buffer starts with</param>
        /// <param name="num">The number of characters to be read at a time</param>
        /// <returns>The string read, or null at the end of the file or on an error</returns>
        public string Gets(string str, int num)
        {
            // The SDK writes at most num characters, the terminator included, into the buffer;
            // the pointer it returns points into the marshalled copy, so it is only tested for null.
            var buffer = new StringBuilder(str, num);
            return this.fopsData.Gets(this.FopsHandle, buffer, num, this.FopsContext) == IntPtr.Zero ? null : buffer.ToString();
        }

        /// <summary>
        /// Puts a string to a file stream using the SDK's file operations. Works equals "fputs".
        /// </summary>
        /// <param name="str">A pointer to the string</param>
        /// <returns>The result code of the SDK</returns>
        public int Puts(string str)
        {
            return this.fopsData.Puts(this.FopsHandle, str, this.FopsContext);
        }

        /// <summary>
        /// Reads a character and returns is as integer using the SDK's file operations.
        /// Works equals "getc".
        /// </summary>
        /// <returns>The character that was read</returns>
        public int Getc()
        {
            return this.fopsData.Getc(this.FopsHandle, this.FopsContext);
        }

        /// <summary>
        /// Outputs a character using the SDK's file operations. Works equals "fputc".
        /// </summary>
        /// <param name="character">The character to be written</param>
        /// <returns>The result code of the SDK</returns>
        public int Putc(int character)
        {
            return this.fopsData.Putc(this.FopsHandle, character, this.FopsContext);
        }

        /// <summary>
        /// Puts a character back to the input stream using the SDK's file operations.
        /// Works equals "ungetc".
        /// </summary>
        /// <param name="character">The character to be written</param>
        /// <returns>The result code of the SDK</returns>
        public int Ungetc(int character)
        {
            return this.fopsData.Ungetc(this.FopsHandle, character, this.FopsContext);
        }

        /// <summary>
        /// Writes the buffer contents to the file using the SDK's file operations.
        /// Works equals "fflush".
        /// </summary>
        /// <returns>The result code of the SDK</returns>
        public int Flush()
        {
            return this.fopsData.Flush(this.FopsHandle, this.FopsContext);
        }

        #endregion

        /// <summary>
        /// Requests the last occurring error using the SDK's file operations.
        /// Works equals "GetLastError".
        /// </summary>
        /// <returns>The last error code</returns>
        public int GetLastError()
        {
            // Reports the last error of the SDK's file operations, which can differ from the Win32
            // last error.
            return this.fopsData.GetLastError(this.FopsContext);
        }
    }
}
