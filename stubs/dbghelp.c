/* Stand-in for Windows' dbghelp.dll: MiniDumpWriteDump writes a minidump of the given process,
   computed from /proc: the "MDMP" header, a thread list stream (thread ids from
   /proc/<pid>/task, no stacks or contexts) and a stream with the text of /proc/<pid>/maps as
   its module list (the Linux maps stream type that breakpad uses). Returns false when it can't
   read the process or write the file. */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

enum { HeaderSize = 32, DirectoryEntrySize = 12, ThreadSize = 48, ThreadListStream = 3, LinuxMapsStream = 0x47670009 };

static void put32(unsigned char *at, uint32_t value)
{
    for (int i = 0; i < 4; i++)
        at[i] = (unsigned char)(value >> (8 * i));
}

int MiniDumpWriteDump(void *process, uint32_t processId, intptr_t file, uint32_t dumpType, void *exceptionParam, void *userStreamParam, void *callbackParam)
{
    char path[64];
    uint32_t threads[4096], threadCount = 0;
    snprintf(path, sizeof path, "/proc/%u/task", processId);
    DIR *tasks = opendir(path);
    if (tasks == NULL)
        return 0;
    for (struct dirent *entry; (entry = readdir(tasks)) != NULL && threadCount < 4096;)
        if (entry->d_name[0] != '.')
            threads[threadCount++] = (uint32_t)atoi(entry->d_name);
    closedir(tasks);

    snprintf(path, sizeof path, "/proc/%u/maps", processId);
    FILE *maps = fopen(path, "r");
    if (maps == NULL)
        return 0;
    size_t mapsLength = 0, capacity = 65536;
    char *mapsText = malloc(capacity);
    for (size_t got; (got = fread(mapsText + mapsLength, 1, capacity - mapsLength, maps)) > 0;)
        if ((mapsLength += got) == capacity)
            mapsText = realloc(mapsText, capacity *= 2);
    fclose(maps);

    uint32_t threadListRva = HeaderSize + 2 * DirectoryEntrySize, threadListSize = 4 + threadCount * ThreadSize;
    uint32_t mapsRva = threadListRva + threadListSize, size = mapsRva + (uint32_t)mapsLength;
    unsigned char *dump = calloc(size, 1);
    memcpy(dump, "MDMP", 4);
    put32(dump + 4, 0xA793);
    put32(dump + 8, 2);
    put32(dump + 12, HeaderSize);
    put32(dump + 20, (uint32_t)time(NULL));
    put32(dump + 24, dumpType);
    uint32_t directory[2][3] = { { ThreadListStream, threadListSize, threadListRva }, { LinuxMapsStream, (uint32_t)mapsLength, mapsRva } };
    for (int i = 0; i < 2; i++)
        for (int j = 0; j < 3; j++)
            put32(dump + HeaderSize + i * DirectoryEntrySize + j * 4, directory[i][j]);
    put32(dump + threadListRva, threadCount);
    for (uint32_t i = 0; i < threadCount; i++)
        put32(dump + threadListRva + 4 + i * ThreadSize, threads[i]);
    memcpy(dump + mapsRva, mapsText, mapsLength);
    free(mapsText);

    int ok = 1;
    for (uint32_t written = 0; ok && written < size;) {
        ssize_t n = write((int)file, dump + written, size - written);
        if (n > 0)
            written += (uint32_t)n;
        else if (n == 0 || errno != EINTR)
            ok = 0;
    }
    free(dump);
    return ok;
}
