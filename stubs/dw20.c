/* Stand-in for the external reporting tool whose path Watson.GetWatsonPath reads from the
   registry. It sends nothing anywhere: it reads the report, prints it, deletes the files the
   report lists to delete and, when the variable temp names a folder, appends an entry for the
   report to dw.log there, as the tool's own debug log would.
     dw20 -d <manifest>     manifest mode: the UTF-16 manifest file; exits 0, or 1 when it
                            can't be read
     dw20 -x -s <handle>    exception mode: the inherited shared memory block that
                            ExceptionModeReport.BuildSharedMemoryBlock writes; writes back the
                            lowest button offered (None when none) and exits 0 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include "utf16.h"

/* The block's layout, Int32 values at these byte offsets, then the manifest text. */
enum { ProcessIdOffset = 0, ThreadIdOffset = 4, ReportingFlagsOffset = 8, ExceptionModeFlagsOffset = 12,
    OfferedButtonsOffset = 16, ChosenButtonOffset = 20, ManifestLengthOffset = 24, ManifestOffset = 28 };

static char handled[256][1024];
static int handledCount = 0;

static void to_slashes(char *path)
{
    for (; *path != 0; path++)
        if (*path == '\\')
            *path = '/';
}

/* Prints each line of the manifest and deletes each file listed to delete. */
static void handle_manifest(const uint16_t *text, long length)
{
    char *manifest = utf16_to_utf8(text, length);
    for (char *line = strtok(manifest, "\r\n"); line != NULL; line = strtok(NULL, "\r\n")) {
        printf("  %s\n", line);
        if (strncmp(line, "FilesToDelete=", 14) == 0 && handledCount < 256) {
            char *path = line + 14;
            to_slashes(path);
            snprintf(handled[handledCount++], 1024, "%s: %s", unlink(path) == 0 ? "Deleted file" : "Could not delete file", path);
        }
    }
    free(manifest);
}

static void write_debug_log(const char *mode)
{
    const char *temp = getenv("temp");
    struct stat folder;
    if (temp == NULL || stat(temp, &folder) != 0 || !S_ISDIR(folder.st_mode))
        return;
    char path[4096], stamp[32];
    snprintf(path, sizeof path, "%s/dw.log", temp);
    to_slashes(path);
    FILE *log = fopen(path, "a");
    if (log == NULL)
        return;
    time_t now = time(NULL);
    strftime(stamp, sizeof stamp, "%H:%M:%S, %m/%d/%Y", localtime(&now));
    fprintf(log, "NEW LOG\r\n%s\r\nReporting tool stand-in, process %d\r\n%s\r\nReporting.\r\n", stamp, (int)getpid(), mode);
    for (int i = 0; i < handledCount; i++)
        fprintf(log, "%s\r\n", handled[i]);
    fprintf(log, "\r\n");
    fclose(log);
}

static int manifest_mode(char *path)
{
    to_slashes(path);
    FILE *file = fopen(path, "rb");
    if (file == NULL)
        return 1;
    fseek(file, 0, SEEK_END);
    long size = ftell(file);
    rewind(file);
    uint16_t *text = malloc(size + 2);
    long length = (long)fread(text, 2, size / 2, file);
    fclose(file);
    int bom = length > 0 && text[0] == 0xFEFF;
    printf("Manifest mode report %s:\n", path);
    handle_manifest(text + bom, length - bom);
    free(text);
    write_debug_log("Manifest Mode");
    return 0;
}

static int exception_mode(int handle)
{
    struct stat status;
    if (fstat(handle, &status) != 0 || status.st_size < ManifestOffset)
        return 1;
    unsigned char *block = mmap(NULL, status.st_size, PROT_READ | PROT_WRITE, MAP_SHARED, handle, 0);
    if (block == MAP_FAILED)
        return 1;
    int32_t offered = *(int32_t *)(block + OfferedButtonsOffset);
    printf("Exception mode report of process %d, thread %d: reporting flags %d, exception mode flags %d, buttons offered %d\n",
        *(int32_t *)(block + ProcessIdOffset), *(int32_t *)(block + ThreadIdOffset), *(int32_t *)(block + ReportingFlagsOffset),
        *(int32_t *)(block + ExceptionModeFlagsOffset), offered);
    handle_manifest((const uint16_t *)(block + ManifestOffset), *(int32_t *)(block + ManifestLengthOffset));
    *(int32_t *)(block + ChosenButtonOffset) = offered & -offered;
    munmap(block, status.st_size);
    write_debug_log("Exception mode");
    return 0;
}

int main(int argc, char **argv)
{
    if (argc == 3 && strcmp(argv[1], "-d") == 0)
        return manifest_mode(argv[2]);
    if (argc == 4 && strcmp(argv[1], "-x") == 0 && strcmp(argv[2], "-s") == 0)
        return exception_mode(atoi(argv[3]));
    fprintf(stderr, "usage: %s -d <manifest> | -x -s <handle>\n", argv[0]);
    return 1;
}
