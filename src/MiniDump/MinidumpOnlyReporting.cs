namespace MS.ErrorReporting.MiniDump
{
    using System;
    using System.Runtime.InteropServices;
    
    using MS.ErrorReporting.Native;
    using MS.ErrorReporting.Native.SafeHandles;

    /// <summary>
    /// The field order and sizes must match the native callback input layout; the union comes last
    /// and is read according to CallbackType.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MiniDumpCallbackInput
    {
        /// <summary>The ID of the process to be dumped.</summary>
        public uint ProcessId;

        /// <summary>A handle to the process to be dumped.</summary>
        public IntPtr ProcessHandle;

        /// <summary>Contains the type of callback.</summary>
        public MiniDumpCallbackType CallbackType;

        #region Union (C#'s version of a C/C++ union), one of the CallbackData-structs ...

        public CallbackUnion CallbackUnion;

        #endregion
    }

    /// <summary>
    /// This struct has no explicit layout attribute, and each bool is marshaled by default as a
    /// 4-byte BOOL.
    /// </summary>
    internal struct CancelInfo 
    {
        public bool CheckCancel;
        public bool Cancel;
    }

    /// <summary>
    /// Every member overlaps at offset 0; only the member that matches CallbackType holds
    /// meaningful data.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct CallbackUnion
    {
        [FieldOffset(0)]
        public IntPtr Status;
        [FieldOffset(0)]
        public MiniDumpThreadCallback Thread;
        [FieldOffset(0)]
        public MiniDumpThreadExCallback ThreadEx;
        [FieldOffset(0)]
        public MiniDumpModuleCallback Module;
        [FieldOffset(0)]
        public MiniDumpIncludeThreadCallback IncludeThread;
        [FieldOffset(0)]
        public MiniDumpIncludeModuleCallback IncludeModule;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct MemoryInfo
    {
        public UInt64 MemoryBase;
        public UInt32 MemorySize;
    }

    /// <summary>Specifies the type of callback.</summary>
    internal enum MiniDumpCallbackType
    {
        /// <summary>
        /// The order sets the numeric values, with ModuleCallback as 0; they must stay in step with
        /// the native callback type numbering.
        /// </summary>
        ModuleCallback,
        ThreadCallback,
        ThreadExCallback,
        IncludeThreadCallback,
        IncludeModuleCallback,
        MemoryCallback,
        CancelCallback,
        WriteKernelMinidumpCallback,
        KernelMinidumpStatusCallback
    };

    [StructLayout(LayoutKind.Sequential)]
    internal struct MiniDumpIncludeModuleCallback
    {
        /// <summary>
        /// Contains the base address of the module that is to be included in
        /// the minidump. This value is used only in a
        /// IncludeModuleCallback callback operation.
        /// </summary>
        public UInt64 BaseOfImage;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct MiniDumpIncludeThreadCallback
    {
        /// <summary>
        /// Contains the thread ID of the thread that is to be included in
        /// the minidump. This value is used only in an
        /// IncludeThreadCallback callback operation.
        /// </summary>
        public UInt32 ThreadId;
    }

    /// <summary>
    /// This struct has no StructLayout attribute, so it falls back to the default sequential layout
    /// for structs. The path and records are native pointers, as every member of CallbackUnion
    /// must hold no object reference.
    /// </summary>
    internal struct MiniDumpModuleCallback
    {
        /// <summary>
        /// Contains the full path name for a loaded module. This value is used
        /// only in an ModuleCallback callback operation.
        /// </summary>
        public IntPtr FullPath;

        /// <summary>
        /// Contains the base address of the module. This value is used only in
        /// a ModuleCallback callback operation.
        /// </summary>
        public UInt64 BaseOfImage;

        /// <summary>
        /// Specifies the size, in bytes, of the executable file image. This
        /// value is used only in a ModuleCallback callback operation.
        /// </summary>
        public UInt32 SizeOfImage;

        /// <summary>
        /// Specifies the checksum value from the executable file header. This
        /// value is used only in a ModuleCallback callback operation.
        /// </summary>
        public UInt32 CheckSum;

        /// <summary>
        /// Contains the timestamp value from the executable file header. This
        /// value is used only in a ModuleCallback callback operation.
        /// </summary>
        public UInt32 TimeDateStamp;

        /// <summary>
        /// Contains version information for the module. This value is used
        /// only in a ModuleCallback callback operation.
        /// </summary>
        public VsFixedFileInfo VersionInfo;

        /// <summary>
        /// Contains CodeView record information. This value is used only in a
        /// ModuleCallback callback operation.
        /// </summary>
        public IntPtr CvRecord;

        /// <summary>
        /// Specifies the size, in bytes, of the CodeView record. This value is
        /// used only in a ModuleCallback callback operation.
        /// </summary>
        public UInt32 SizeOfCvRecord;

        /// <summary>
        /// Contains miscellaneous record information. This value is used only
        /// in a ModuleCallback callback operation.
        /// </summary>
        public IntPtr MiscRecord;

        /// <summary>
        /// Specifies the size, in bytes, of the miscellaneous record. This
        /// value is used only in a ModuleCallback callback operation.
        /// </summary>
        public UInt32 SizeOfMiscRecord;
    }

    /// <summary>
    /// All outputs share offset 0; the callback writes only the member that belongs to the current
    /// callback type.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct MiniDumpCallbackOutput
    {
        /// <summary>
        /// Is set by the callback implementation to indicate which portions
        /// of a module entry should be written to the minidump. This value is
        /// used only in a ModuleCallback callback operation.
        /// </summary>
        [FieldOffset(0)]
        public uint ModuleWriteFlags;

        /// <summary>
        /// Is set by the callback implementation to indicate which portions
        /// of a thread entry should be written to the minidump. This value is
        /// used only in a ThreadCallback or ThreadExCallback callback operation.
        /// </summary>
        [FieldOffset(0)]
        public uint ThreadWriteFlags;

        /// <summary>
        /// Is set by the callback implementation to specify the specific
        /// areas of memory to write to the minidump. This value is used only
        /// in a MemoryCallback callback operation.
        /// </summary>
        [FieldOffset(0)]
        public MemoryInfo MemoryInfo;

        /// <summary>
        /// Is set by the callback implementation to indicate whether the
        /// dump operation should be canceled. This value is used only in a
        /// CancelCallback callback operation.
        /// </summary>
        [FieldOffset(0)]
        public CancelInfo CancelInfo;

        /// <summary>
        /// This private pointer-sized member at offset 0 makes the union at least pointer-sized.
        /// </summary>
        [FieldOffset(0)]
        private IntPtr Handle;
    }

    /// <summary> MINIDUMP_THREAD_CALLBACK; Context holds the x64 CONTEXT record </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal unsafe struct MiniDumpThreadCallback
    {
        public UInt32 ThreadId;
        public IntPtr ThreadHandle;
        public fixed byte Context[1232];
        public UInt32 SizeOfContext;
        public UInt64 StackBase;
        public UInt64 StackEnd;
    }

    /// <summary> MINIDUMP_THREAD_EX_CALLBACK; Context holds the x64 CONTEXT record </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal unsafe struct MiniDumpThreadExCallback
    {
        public UInt32 ThreadId;
        public IntPtr ThreadHandle;
        public fixed byte Context[1232];
        public UInt32 SizeOfContext;
        public UInt64 StackBase;
        public UInt64 StackEnd;
        public UInt64 BackingStoreBase;
        public UInt64 BackingStoreEnd;
    }

    /// <summary> VS_FIXEDFILEINFO </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct VsFixedFileInfo
    {
        public UInt32 Signature;
        public UInt32 StrucVersion;
        public UInt32 FileVersionMS;
        public UInt32 FileVersionLS;
        public UInt32 ProductVersionMS;
        public UInt32 ProductVersionLS;
        public UInt32 FileFlagsMask;
        public UInt32 FileFlags;
        public UInt32 FileOS;
        public UInt32 FileType;
        public UInt32 FileSubtype;
        public UInt32 FileDateMS;
        public UInt32 FileDateLS;
    }
}
