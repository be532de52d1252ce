/*
 * Wraps native Win32 handles for managed code. Each Safe*Handle class frees its handle when
 * released, through CloseHandle or, for a mapped view, UnmapViewOfFile. InteropHandle sits over
 * any SafeHandle: the first read of InteropReadyHandle adds one reference and caches the raw
 * pointer, and Dispose or the finalizer drops that reference again. The SafeHandle therefore
 * cannot be released while the raw pointer is in use.
 */
namespace MS.ErrorReporting.Native
{
    using System;
    using MS.ErrorReporting.MiniDump;
    using MS.ErrorReporting.Native.SafeHandles;
    
    internal static class Guids
    {
        internal static Guid ClsIdClrRuntimeHost = new Guid("90F1A06E-7712-4762-86B5-7A5EBA6BDB02");
        internal static Guid IIdIClrRuntimeHost = new Guid("90F1A06C-7712-4762-86B5-7A5EBA6BDB02");
        internal static Guid IIdIClrErrorReportingManager = new Guid("980D2F1A-BF79-4c08-812A-BB9778928F78");
    }
}

namespace MS.ErrorReporting.Native.SafeHandles
{
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;

    internal sealed class InteropHandle<T> : IDisposable
        where T : SafeHandle
    {
        private bool owner;
        private T handle;
        /// <summary>
        /// True while this wrapper holds the reference taken by DangerousAddRef; it gates both the
        /// one-time add-ref and the single matching release.
        /// </summary>
        private bool mustRelease;
        private IntPtr interopHandle;

        public InteropHandle(T handle, bool owner)
        {
            this.handle = handle;
            this.owner = owner;
        }

        [Conditional("DEBUG")]
        void AssertValidState()
        {
        }

        public T Handle
        {
            get
            {
                return this.handle;
            }
        }

        public IntPtr InteropReadyHandle
        {
            get
            {
                // The reference is taken only on the first read; later reads return the cached
                // pointer, so any number of reads needs just one release.
                if (!this.mustRelease)
                {
                    RuntimeHelpers.PrepareConstrainedRegions();
                    try
                    {
                        // DangerousAddRef sets mustRelease only once the count has been raised, so
                        // a throw here leaves nothing to release.
                        this.handle.DangerousAddRef(ref this.mustRelease);
                        this.interopHandle = handle.DangerousGetHandle();
                    }
                    finally
                    {
                    }
                }
                return this.interopHandle;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        ~InteropHandle()
        {
            Dispose(false);
        }

        /// <summary>
        /// On the finalizer path only the reference is dropped; the wrapped SafeHandle is left to
        /// its own finalization rather than disposed from here.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (this.mustRelease)
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                try
                {
                    this.handle.DangerousRelease();
                    this.mustRelease = false;
                }
                finally
                {
                }
            }
            if (disposing)
            {
                if (owner)
                {
                    this.handle.Dispose();
                }
                GC.SuppressFinalize(this);
            }
        }
    }

    /// <summary>
    /// The base class treats zero and -1 as invalid, so ReleaseHandle runs only for a real handle;
    /// the private constructor lets the interop marshaller create the instance when a native call
    /// returns one.
    /// </summary>
    internal sealed class SafeEventHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeEventHandle()
            : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.CloseHandle(handle);
        }
    }
    
    internal sealed class SafeFileMappingHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeFileMappingHandle()
            : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.CloseHandle(handle);
        }
    }
    
    internal sealed class SafeMutexHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeMutexHandle()
            : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.CloseHandle(handle);
        }
    }

    internal sealed class SafeProcessHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Wraps a handle obtained elsewhere; with ownResource false the base class never calls
        /// ReleaseHandle, so closing stays with the caller.
        /// </summary>
        public SafeProcessHandle(IntPtr handle, bool ownResource) : base(ownResource)
        {
            this.SetHandle(handle);
        }

        private SafeProcessHandle()
            : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.CloseHandle(handle);
        }
    }

    internal sealed class SafeThreadHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeThreadHandle(IntPtr handle, bool ownResource)
            : base(ownResource)
        {
            this.SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.CloseHandle(handle);
        }
    }
    
    internal sealed class SafeViewMappingHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeViewMappingHandle()
            : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            // A mapped view is freed by unmapping its base address rather than by CloseHandle.
            return NativeMethods.UnmapViewOfFile(handle);
        }
    }
}
