using System;
using MS.ErrorReporting.Native;
using MS.ErrorReporting.Native.SafeHandles;

namespace MS.ErrorReporting
{
    /// <summary>
    /// The shared memory block of an exception-mode report, its mapped view, and the handles of
    /// the reporting tool's process and thread; Dispose releases them all.
    /// </summary>
    public sealed class ExceptionModeResources : IDisposable
    {
        internal ExceptionModeResources(InteropHandle<SafeFileMappingHandle> fileMapping, SafeViewMappingHandle view)
        {
            this.fileMapping = fileMapping;
            this.view = view;
        }

        internal InteropHandle<SafeFileMappingHandle> FileMapping
        {
            get { return this.fileMapping; }
        }

        internal SafeViewMappingHandle View
        {
            get { return this.view; }
        }

        internal SafeProcessHandle WatsonProcess
        {
            get { return this.watsonProcess; }
        }

        internal void SetProcessInformation(ProcessInformation processInformation)
        {
            this.watsonProcess = new SafeProcessHandle(processInformation.hProcess, true);
            this.watsonThread = new SafeThreadHandle(processInformation.hThread, true);
        }

        public void Dispose()
        {
            if (this.watsonThread != null)
            {
                this.watsonThread.Dispose();
            }
            if (this.watsonProcess != null)
            {
                this.watsonProcess.Dispose();
            }
            this.view.Dispose();
            this.fileMapping.Dispose();
        }

        private InteropHandle<SafeFileMappingHandle> fileMapping;
        private SafeViewMappingHandle view;
        private SafeProcessHandle watsonProcess = null;
        private SafeThreadHandle watsonThread = null;
    }
}
