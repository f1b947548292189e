/* Stand-in for the Windows shell32.dll/user32.dll entry points that the product's P/Invoke calls
   (021 ValneTro, 027's ShellIconManager). Under Mono a <dllmap> sends those calls here.
   ShellExecute opens a file as this machine's shell would: a .exe (a .NET program) runs under mono,
   anything else goes to xdg-open (or Debian's "see"); a missing file gives ERROR_FILE_NOT_FOUND.
   There is no shell icon store or window manager to ask: SHGetFileInfo finds nothing and
   GetForegroundWindow knows no window, which the callers handle as on Windows. */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/wait.h>
#include <unistd.h>

void *ShellExecute(void *hwnd, const char *operation, const char *file, const char *parameters, const char *dir, int show)
{
    if (!file) return (void *)2;
    char *path = strdup(file);
    for (char *p = path; *p; p++)
        if (*p == '\\') *p = '/';
    if (access(path, F_OK) != 0) {
        fprintf(stderr, "ShellExecute: cannot find '%s'\n", path);
        free(path);
        return (void *)2; /* ERROR_FILE_NOT_FOUND */
    }
    char *full = realpath(path, NULL); /* xdg-open takes a relative "c:/dir/f" for a URL */
    if (full) { free(path); path = full; }
    size_t len = strlen(path);
    const char *script = len > 4 && strcasecmp(path + len - 4, ".exe") == 0
        ? "exec mono \"$0\" $1"
        : "command -v xdg-open >/dev/null && exec xdg-open \"$0\"; exec see \"$0\"";
    pid_t pid = fork();
    if (pid == 0) {
        if (fork() == 0) { /* the grandchild runs on its own, so no zombie is left */
            if (dir && *dir) chdir(dir);
            execl("/bin/sh", "sh", "-c", script, path, parameters ? parameters : "", (char *)NULL);
            _exit(127);
        }
        _exit(0);
    }
    if (pid > 0) waitpid(pid, NULL, 0);
    free(path);
    return pid > 0 ? (void *)42 : (void *)8; /* > 32 is success */
}

void *SHGetFileInfo(const char *path, uint32_t attributes, void *info, uint32_t size, uint32_t flags) { return NULL; }
int DestroyIcon(void *icon) { return 1; }
void *GetForegroundWindow(void) { return NULL; }
int SetForegroundWindow(void *hwnd) { return 0; }
void *SetActiveWindow(void *hwnd) { return NULL; }
