/* Stand-in for the Windows mpr.dll entry points that 016 EVTATIX.NAS calls (WNetAddConnection2A,
   WNetCancelConnection2). Under Mono a <dllmap> sends those calls here. This machine has no drive
   letters and no SMB client, and Mono (MONO_IOMAP=all) reads a UNC path \\server\share as
   /server/share: a connection succeeds when that folder is there and can be read and written
   (a share mounted there by the system), and the drive letter is noted as connected. */
#include <errno.h>
#include <stdint.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define NO_ERROR 0
#define ERROR_ACCESS_DENIED 5
#define ERROR_BAD_NETPATH 53
#define ERROR_INVALID_PARAMETER 87
#define ERROR_ALREADY_ASSIGNED 85
#define ERROR_BAD_DEV_TYPE 66
#define ERROR_NOT_CONNECTED 2250
#define RESOURCETYPE_DISK 1

typedef struct
{
    int32_t dwScope, dwType, dwDisplayType, dwUsage;
    const char *lpLocalName, *lpRemoteName, *lpComment, *lpProvider;
} NETRESOURCEA;

static char connected[26]; /* drive letters connected by this process */

static int letter_index(const char *name)
{
    if (name == NULL || name[0] == 0 || name[1] != ':') return -1;
    char c = name[0] & ~0x20;
    return (c >= 'A' && c <= 'Z') ? c - 'A' : -1;
}

int32_t WNetAddConnection2A(const NETRESOURCEA *resource, const char *password, const char *username, int32_t flags)
{
    if (resource == NULL || resource->lpRemoteName == NULL) return ERROR_INVALID_PARAMETER;
    if (resource->dwType != RESOURCETYPE_DISK) return ERROR_BAD_DEV_TYPE;
    int letter = letter_index(resource->lpLocalName);
    if (resource->lpLocalName != NULL && resource->lpLocalName[0] && letter < 0) return ERROR_INVALID_PARAMETER;
    if (letter >= 0 && connected[letter]) return ERROR_ALREADY_ASSIGNED;

    const char *remote = resource->lpRemoteName;
    if (strncmp(remote, "\\\\", 2) != 0 && strncmp(remote, "//", 2) != 0) return ERROR_BAD_NETPATH;
    char path[4096];
    size_t n = strlen(remote + 1);
    if (n >= sizeof path) return ERROR_BAD_NETPATH;
    memcpy(path, remote + 1, n + 1); /* \\server\share -> /server/share */
    for (char *p = path; *p; p++)
        if (*p == '\\') *p = '/';

    struct stat st;
    if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode)) return ERROR_BAD_NETPATH;
    if (access(path, R_OK | W_OK | X_OK) != 0) return errno == EACCES ? ERROR_ACCESS_DENIED : ERROR_BAD_NETPATH;
    if (letter >= 0) connected[letter] = 1;
    return NO_ERROR;
}

int32_t WNetCancelConnection2(const char *name, int32_t flags, int32_t force)
{
    int letter = letter_index(name);
    if (letter < 0 || !connected[letter]) return ERROR_NOT_CONNECTED;
    connected[letter] = 0;
    return NO_ERROR;
}
