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
        /// MiniDumpWriteDump reports failure, but an exception thrown while opening the file on the
        /// worker thread is not caught here.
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
        }

        private void WriteDump()
        {
            IntPtr exceptions;

            FileStream outfile;

            Process curr = Process.GetCurrentProcess();

            if (!includeExceptionInformation)
            {
                exceptions = IntPtr.Zero;
            }
            else
            {
                // These exception pointers belong to the worker thread, which is not handling any
                // exception, so the crash context of the calling thread is not what gets captured.
                exceptions = Marshal.GetExceptionPointers();
            }
            // OpenOrCreate does not truncate the file. An existing longer file keeps trailing
            // bytes beyond the new dump.
            outfile = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            try
            {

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
            finally
            {
                if (outfile != null)
                {
                    outfile.Dispose();
                }
            }
        }

        private bool Success
        {
            get { return success; }
        }

        private ManifestModeReport details = null;

        private bool includeExceptionInformation = false;

        private string path = null;

        private bool success = false;
    }
}
