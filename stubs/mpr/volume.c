/* Stand-in for kernel32's GetVolumeInformation (023 LBServerManager's backup drive check), in the
   mpr stand-in's library. Under Mono (MONO_IOMAP=all) a drive root "D:\" is the root of the one
   file tree, so the volume is the mount that holds the path: its file system type (ext4, xfs ...),
   its device as the volume name, and its serial number and name length from statvfs. */
#define _GNU_SOURCE
#include <mntent.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/statvfs.h>

static void copy_out(char *buffer, uint32_t size, const char *text)
{
    if (buffer == NULL || size == 0) return;
    snprintf(buffer, size, "%s", text);
}

int32_t GetVolumeInformation(const char *rootPath, char *volumeName, uint32_t volumeNameSize, uint32_t *serialNumber,
                             uint32_t *maxComponentLength, uint32_t *fileSystemFlags, char *fileSystemName, uint32_t fileSystemNameSize)
{
    char path[4096] = "/";
    if (rootPath != NULL)
    {
        const char *p = rootPath;
        if (p[0] && p[1] == ':') p += 2; /* drop the drive letter */
        while (*p == '\\' || *p == '/') p++;
        snprintf(path, sizeof path, "/%s", p);
        for (char *q = path; *q; q++)
            if (*q == '\\') *q = '/';
    }

    struct statvfs vfs;
    if (statvfs(path, &vfs) != 0) return 0;

    /* The mount holding the path is the longest mount point that starts it. */
    FILE *mounts = setmntent("/proc/self/mounts", "r");
    if (mounts == NULL) return 0;
    char type[256] = "", device[256] = "";
    size_t best = 0;
    struct mntent *m;
    while ((m = getmntent(mounts)) != NULL)
    {
        size_t len = strlen(m->mnt_dir);
        int under = strncmp(path, m->mnt_dir, len) == 0 && (len == 1 || path[len] == '/' || path[len] == 0);
        if (under && len >= best)
        {
            best = len;
            snprintf(type, sizeof type, "%s", m->mnt_type);
            snprintf(device, sizeof device, "%s", m->mnt_fsname);
        }
    }
    endmntent(mounts);
    if (type[0] == 0) return 0;

    copy_out(volumeName, volumeNameSize, device);
    copy_out(fileSystemName, fileSystemNameSize, type);
    if (serialNumber) *serialNumber = (uint32_t)vfs.f_fsid;
    if (maxComponentLength) *maxComponentLength = (uint32_t)vfs.f_namemax;
    if (fileSystemFlags) *fileSystemFlags = 0;
    return 1;
}
