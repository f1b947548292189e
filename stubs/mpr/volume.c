/* Stand-in for kernel32's GetVolumeInformation (023 LBServerManager's backup drive check) and
   GetDriveType (006 WelbeTix's drive lists), in the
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

/* The mount that holds a Windows root path ("D:\\..." under MONO_IOMAP is the one file tree): its
   file system type and device. Returns 0 when the path does not exist. */
static int mount_of(const char *rootPath, char *path, size_t pathSize, char *type, size_t typeSize, char *device, size_t deviceSize)
{
    snprintf(path, pathSize, "/");
    if (rootPath != NULL)
    {
        const char *p = rootPath;
        if (p[0] && p[1] == ':') p += 2; /* drop the drive letter */
        while (*p == '\\' || *p == '/') p++;
        snprintf(path, pathSize, "/%s", p);
        for (char *q = path; *q; q++)
            if (*q == '\\') *q = '/';
    }

    struct statvfs vfs;
    if (statvfs(path, &vfs) != 0) return 0;

    /* The mount holding the path is the longest mount point that starts it. */
    FILE *mounts = setmntent("/proc/self/mounts", "r");
    if (mounts == NULL) return 0;
    type[0] = device[0] = 0;
    size_t best = 0;
    struct mntent *m;
    while ((m = getmntent(mounts)) != NULL)
    {
        size_t len = strlen(m->mnt_dir);
        int under = strncmp(path, m->mnt_dir, len) == 0 && (len == 1 || path[len] == '/' || path[len] == 0);
        if (under && len >= best)
        {
            best = len;
            snprintf(type, typeSize, "%s", m->mnt_type);
            snprintf(device, deviceSize, "%s", m->mnt_fsname);
        }
    }
    endmntent(mounts);
    return type[0] != 0;
}

int32_t GetVolumeInformation(const char *rootPath, char *volumeName, uint32_t volumeNameSize, uint32_t *serialNumber,
                             uint32_t *maxComponentLength, uint32_t *fileSystemFlags, char *fileSystemName, uint32_t fileSystemNameSize)
{
    char path[4096], type[256], device[256];
    struct statvfs vfs;
    if (!mount_of(rootPath, path, sizeof path, type, sizeof type, device, sizeof device) || statvfs(path, &vfs) != 0) return 0;

    copy_out(volumeName, volumeNameSize, device);
    copy_out(fileSystemName, fileSystemNameSize, type);
    if (serialNumber) *serialNumber = (uint32_t)vfs.f_fsid;
    if (maxComponentLength) *maxComponentLength = (uint32_t)vfs.f_namemax;
    if (fileSystemFlags) *fileSystemFlags = 0;
    return 1;
}

/* kernel32's GetDriveType (006 WelbeTix's folder picker and data path suggestions): 1 for a path
   that does not exist, 4 for a network file system, 6 for a memory one, 0 for the kernel's own
   (proc, sysfs ...), else 3 (fixed). */
uint32_t GetDriveType(const char *rootPath)
{
    char path[4096], type[256], device[256];
    if (!mount_of(rootPath, path, sizeof path, type, sizeof type, device, sizeof device)) return 1;
    static const char *remote[] = { "nfs", "nfs4", "cifs", "smb3", "smbfs", "sshfs", "fuse.sshfs", 0 };
    static const char *kernel[] = { "proc", "sysfs", "devpts", "cgroup", "cgroup2", "securityfs", "debugfs",
                                    "tracefs", "mqueue", "pstore", "bpf", "configfs", "hugetlbfs", "binfmt_misc", "autofs", 0 };
    for (int i = 0; remote[i]; i++) if (strcmp(type, remote[i]) == 0) return 4;
    for (int i = 0; kernel[i]; i++) if (strcmp(type, kernel[i]) == 0) return 0;
    if (strcmp(type, "tmpfs") == 0 || strcmp(type, "devtmpfs") == 0 || strcmp(type, "ramfs") == 0) return 6;
    return 3;
}
