using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using MS.ErrorReporting.Native;
using MS.ErrorReporting.Native.SafeHandles;

namespace MS.ErrorReporting
{
    /// <summary>
    /// A report that Watson.SendReport hands to the reporting tool in a shared memory block.
    /// </summary>
    public sealed class ExceptionModeReport : ErrorReport
    {
        // Layout of the block, Int32 values at these byte offsets: 0 this process's id, 4 the
        // native id of the calling thread, 8 ReportingFlags, 12 ExceptionModeFlags, 16 the buttons
        // offered (CrashTimeDialogStates), 20 the button chosen, which the tool writes back,
        // 24 the length in UTF-16 characters of the manifest text (GenerateManifest) that
        // follows from 28.
        private const int ProcessIdOffset = 0;
        private const int ThreadIdOffset = 4;
        private const int ReportingFlagsOffset = 8;
        private const int ExceptionModeFlagsOffset = 12;
        private const int OfferedButtonsOffset = 16;
        private const int ChosenButtonOffset = 20;
        private const int ManifestLengthOffset = 24;
        private const int ManifestOffset = 28;

        public ExceptionModeReport()
        {
        }

        /// <summary> The buttons the crash-time dialog offers </summary>
        public CrashTimeDialogStates CrashTimeDialogStates
        {
            get { return this.crashTimeDialogStates; }
            set { this.crashTimeDialogStates = value; }
        }

        public ExceptionModeFlags ExceptionModeFlags
        {
            get { return this.exceptionModeFlags; }
            set { this.exceptionModeFlags = value; }
        }

        /// <summary> Creates the inheritable block that the reporting tool reads </summary>
        public ExceptionModeResources BuildSharedMemoryBlock()
        {
            string manifest = GenerateManifest();
            int size = ManifestOffset + manifest.Length * 2;

            SecurityAttributes attributes = new SecurityAttributes();
            attributes.nLength = Marshal.SizeOf(attributes);
            attributes.bInheritHandle = true;
            SafeFileMappingHandle mapping = NativeMethods.CreateFileMapping(NativeMethods.InvalidHandleValue, ref attributes, NativeMethods.PageReadWrite, 0, (uint)size, null);
            if (mapping.IsInvalid)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            SafeViewMappingHandle view = NativeMethods.MapViewOfFile(mapping, NativeMethods.FileMapWrite, 0, 0, UIntPtr.Zero);
            if (view.IsInvalid)
            {
                int error = Marshal.GetLastWin32Error();
                mapping.Dispose();
                throw new Win32Exception(error);
            }

            IntPtr block = view.DangerousGetHandle();
            Marshal.WriteInt32(block, ProcessIdOffset, Process.GetCurrentProcess().Id);
            Marshal.WriteInt32(block, ThreadIdOffset, NativeMethods.GetCurrentThreadId());
            Marshal.WriteInt32(block, ReportingFlagsOffset, (int)ReportingFlags);
            Marshal.WriteInt32(block, ExceptionModeFlagsOffset, (int)this.exceptionModeFlags);
            Marshal.WriteInt32(block, OfferedButtonsOffset, (int)this.crashTimeDialogStates);
            Marshal.WriteInt32(block, ChosenButtonOffset, (int)CrashTimeDialogStates.None);
            Marshal.WriteInt32(block, ManifestLengthOffset, manifest.Length);
            Marshal.Copy(manifest.ToCharArray(), 0, block + ManifestOffset, manifest.Length);
            return new ExceptionModeResources(new InteropHandle<SafeFileMappingHandle>(mapping, true), view);
        }

        /// <summary> The button the reporting tool wrote back into the block </summary>
        public static CrashTimeDialogStates GetDialogStateFromWatson(ExceptionModeResources resources)
        {
            return (CrashTimeDialogStates)Marshal.ReadInt32(resources.View.DangerousGetHandle(), ChosenButtonOffset);
        }

        private CrashTimeDialogStates crashTimeDialogStates = CrashTimeDialogStates.None;
        private ExceptionModeFlags exceptionModeFlags = ExceptionModeFlags.None;
    }
}
