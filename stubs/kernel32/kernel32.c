/* Stand-in for the one Windows call the desktop save makes (kernel32's GetDiskFreeSpaceEx), for Linux:
   the free and total bytes of the file system that holds the folder. */
#include <stdint.h>
#include <sys/statvfs.h>

int GetDiskFreeSpaceEx(const char *directory, uint64_t *freeBytesAvailable, uint64_t *totalBytes, uint64_t *totalFreeBytes)
{
    struct statvfs fs;
    if (statvfs(directory, &fs) != 0)
        return 0;
    *freeBytesAvailable = (uint64_t)fs.f_bavail * fs.f_frsize;
    *totalBytes = (uint64_t)fs.f_blocks * fs.f_frsize;
    *totalFreeBytes = (uint64_t)fs.f_bfree * fs.f_frsize;
    return 1;
}
