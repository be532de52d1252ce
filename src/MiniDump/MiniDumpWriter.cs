using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using MS.ErrorReporting.Native;
using System.Threading;

namespace MS.ErrorReporting.MiniDump
{
    public sealed class MiniDumpWriter
    {
        /// <summary>
        /// This blocks the caller until the dump attempt finishes. It returns false if
        /// MiniDumpWriteDump reports failure or the file cannot be opened.
        /// </summary>
        public static bool Write(ManifestModeReport details, bool includeExceptionInformation, string path)
        {
            if (details == null)
                throw new ArgumentNullException("details");

            if (path == null)
                throw new ArgumentNullException("path");

            // A null path gets ArgumentNullException above; this check then only has to catch the
            // empty string.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentOutOfRangeException("path", path, ExceptionStrings.EmptyMiniDumpPath);

            Thread workerThread;

            MiniDumpWriter writer = new MiniDumpWriter(details, includeExceptionInformation, path);

            // The dump is written from a separate thread and not from the thread that calls Write.
            workerThread = new Thread(new ThreadStart(writer.WriteDump));
            workerThread.Start();
            workerThread.Join();

            return writer.Success;
        }

        private MiniDumpWriter(ManifestModeReport details, bool includeExceptionInformation, string path)
        {
            this.details                    = details;
            this.includeExceptionInformation= includeExceptionInformation;
            this.path                       = path;

            // Exception pointers belong to a thread, so they are taken here, on the thread that
            // calls Write and is handling the exception.
            if (includeExceptionInformation)
                this.exceptionPointers = Marshal.GetExceptionPointers();
        }

        private void WriteDump()
        {
            IntPtr exceptions;

            FileStream outfile = null;

            Process curr = Process.GetCurrentProcess();

            if (!includeExceptionInformation)
            {
                exceptions = IntPtr.Zero;
            }
            else
            {
                exceptions = exceptionPointers;
            }
            try
            {
                // Create truncates an existing file, so no bytes of an older dump remain.
                outfile = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None);

                // The dump always captures full memory, whatever the report details; the details
                // field is stored but not passed here.
                success = NativeMethods.MiniDumpWriteDump(
                    curr.Handle,
                    curr.Id,
                    outfile.SafeFileHandle,
                    MiniDumpTypes.FullMemory,
                    exceptions,
                    IntPtr.Zero,
                    IntPtr.Zero);
            }
            catch (IOException)
            {
                // A path that cannot be opened fails the dump; success stays false.
            }
            catch (UnauthorizedAccessException)
            {
            }
            finally
            {
                if (outfile != null)
                {
                    outfile.Dispose();
                }
                curr.Dispose();
            }
        }

        private bool Success
        {
            get { return success; }
        }

        private ManifestModeReport details = null;

        private bool includeExceptionInformation = false;

        private IntPtr exceptionPointers = IntPtr.Zero;

        private string path = null;

        private bool success = false;
    }
}
