/* Stand-in for Windows' kernel32.dll: the functions MS.ErrorReporting's NativeMethods imports,
   done with Linux calls. MS.ErrorReporting.dll.config maps kernel32.dll to this library under
   Mono. Handles are file descriptors (a mapping is a memfd a child inherits under the same
   number, a process or thread handle an open /proc directory); only handles given out here are
   closed. */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <sys/syscall.h>
#include <sys/wait.h>
#include <unistd.h>
#include "utf16.h"

extern char **environ;

typedef struct { int32_t nLength; void *lpSecurityDescriptor; int32_t bInheritHandle; } SecurityAttributes;
typedef struct { intptr_t hProcess, hThread; int32_t dwProcessId, dwThreadId; } ProcessInformation;

enum { Free, Mapping, View, Process, Thread };
static struct { int kind; intptr_t handle; size_t length; pid_t pid; int waited, exitCode; } handles[256];

static int add_handle(int kind, intptr_t handle, size_t length, pid_t pid)
{
    for (int i = 0; i < 256; i++)
        if (handles[i].kind == Free) {
            handles[i].kind = kind;
            handles[i].handle = handle;
            handles[i].length = length;
            handles[i].pid = pid;
            handles[i].waited = 0;
            return 1;
        }
    errno = EMFILE;
    return 0;
}

static int find_handle(intptr_t handle, int kind)
{
    for (int i = 0; i < 256; i++)
        if (handles[i].kind != Free && handles[i].handle == handle && (kind == Free || handles[i].kind == kind))
            return i;
    errno = EBADF;
    return -1;
}

int GetCurrentThreadId(void)
{
    return (int)syscall(SYS_gettid);
}

void OutputDebugStringW(const uint16_t *text)
{
    char *message = utf16_to_utf8(text, -1);
    fprintf(stderr, "%s\n", message);
    free(message);
}

/* Only the page-file-backed form (file is INVALID_HANDLE_VALUE) that the library uses. */
intptr_t CreateFileMappingW(intptr_t file, SecurityAttributes *attributes, uint32_t protect, uint32_t sizeHigh, uint32_t sizeLow, const uint16_t *name)
{
    int inherit = attributes != NULL && attributes->bInheritHandle;
    int fd = memfd_create("CreateFileMapping", inherit ? 0 : MFD_CLOEXEC);
    if (fd < 0)
        return 0;
    if (ftruncate(fd, (off_t)sizeHigh << 32 | sizeLow) != 0 || !add_handle(Mapping, fd, 0, 0)) {
        int error = errno;
        close(fd);
        errno = error;
        return 0;
    }
    return fd;
}

void *MapViewOfFile(intptr_t mapping, uint32_t access, uint32_t offsetHigh, uint32_t offsetLow, size_t length)
{
    struct stat status;
    off_t offset = (off_t)offsetHigh << 32 | offsetLow;
    if (find_handle(mapping, Mapping) < 0 || fstat((int)mapping, &status) != 0)
        return NULL;
    if (length == 0)
        length = status.st_size - offset;
    void *view = mmap(NULL, length, (access & 2) ? PROT_READ | PROT_WRITE : PROT_READ, MAP_SHARED, (int)mapping, offset);
    if (view == MAP_FAILED)
        return NULL;
    if (!add_handle(View, (intptr_t)view, length, 0)) {
        munmap(view, length);
        return NULL;
    }
    return view;
}

int UnmapViewOfFile(void *view)
{
    int i = find_handle((intptr_t)view, View);
    if (i < 0 || munmap(view, handles[i].length) != 0)
        return 0;
    handles[i].kind = Free;
    return 1;
}

int CloseHandle(intptr_t handle)
{
    int i = find_handle(handle, Free);
    if (i < 0 || handles[i].kind == View) {
        errno = EBADF;
        return 0;
    }
    handles[i].kind = Free;
    return close((int)handle) == 0;
}

/* Splits a command line the Windows way: the first token names the program, later tokens are
   split at blanks outside double quotes. environment and currentDirectory are not used (the
   library passes none), and inheritable descriptors are always inherited. */
int CreateProcessW(const uint16_t *applicationName, const uint16_t *commandLine, void *processAttributes, void *threadAttributes, int inheritHandles, uint32_t creationFlags, void *environment, const uint16_t *currentDirectory, void *startupInfo, ProcessInformation *processInformation)
{
    char *line = utf16_to_utf8(commandLine, -1), *arguments[64], *out = line;
    int count = 0, quoted = 0;
    for (char *p = line; *p != 0 && count < 63;) {
        arguments[count++] = out;
        for (; *p != 0 && (quoted || (*p != ' ' && *p != '\t')); p++)
            if (*p == '"')
                quoted = !quoted;
            else
                *out++ = *p;
        while (*p == ' ' || *p == '\t')
            p++;
        *out++ = 0;
    }
    arguments[count] = NULL;
    char *application = applicationName != NULL ? utf16_to_utf8(applicationName, -1) : NULL;
    if (application != NULL)
        arguments[0] = application;
    pid_t pid;
    int error = count == 0 && application == NULL ? ENOENT : application != NULL
        ? posix_spawn(&pid, application, NULL, NULL, arguments, environ)
        : posix_spawnp(&pid, arguments[0], NULL, NULL, arguments, environ);
    free(application);
    free(line);
    if (error != 0) {
        errno = error;
        return 0;
    }
    char path[64];
    snprintf(path, sizeof path, "/proc/%d", pid);
    int process = open(path, O_RDONLY | O_DIRECTORY | O_CLOEXEC);
    snprintf(path, sizeof path, "/proc/%d/task/%d", pid, pid);
    int thread = open(path, O_RDONLY | O_DIRECTORY | O_CLOEXEC);
    add_handle(Process, process, 0, pid);
    add_handle(Thread, thread, 0, pid);
    processInformation->hProcess = process;
    processInformation->hThread = thread;
    processInformation->dwProcessId = pid;
    processInformation->dwThreadId = pid;
    return 1;
}

/* Waits for the child (Mono can't wait for a process it didn't start) and gives its exit
   status, or 128 plus the signal that ended it. */
int GetExitCodeProcess(intptr_t process, int32_t *exitCode)
{
    int i = find_handle(process, Process), status;
    if (i < 0)
        return 0;
    if (!handles[i].waited) {
        pid_t done;
        while ((done = waitpid(handles[i].pid, &status, 0)) < 0 && errno == EINTR)
            ;
        if (done < 0)
            return 0;
        handles[i].waited = 1;
        handles[i].exitCode = WIFEXITED(status) ? WEXITSTATUS(status) : 128 + WTERMSIG(status);
    }
    *exitCode = handles[i].exitCode;
    return 1;
}
