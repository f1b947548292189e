/* Stand-in for the Windows kernel32.dll/advapi32.dll entry points that the product's P/Invoke calls
   (015 AlneMex: named events, mutexes and shared memory; 007 AlmeVo: CreateProcess, WaitForSingleObject,
   SetThreadExecutionState). Under Mono a <dllmap> sends those calls here. Named objects live in POSIX
   shared memory (/dev/shm/k32_<name>), so they really pass between the processes of this machine.
   An event or mutex is a state word that waiters sleep on with a futex; it remembers the processes
   holding it, so, as on Windows, it starts afresh once all of them are gone, and a mutex whose owner
   died is taken over. */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <linux/futex.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <sys/syscall.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

#define WAIT_OBJECT_0 0u
#define WAIT_TIMEOUT 258u
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu
#define HOLDERS 64

typedef struct { int state; int manual; int owner; int ready; int holders[HOLDERS]; } shared_obj;
enum { H_EVENT = 1, H_MUTEX, H_MAPPING, H_PROCESS };
typedef struct { int type; int fd; shared_obj *obj; int slot; pid_t pid; int exited; } handle;

static __thread uint32_t last_error;
uint32_t GetLastError(void) { return last_error; }

/* "Global\Name" -> "/k32_Global_Name" */
static void shm_name(const char *name, char *out, size_t size)
{
    snprintf(out, size, "/k32_%s", name);
    for (char *p = out + 1; *p; p++)
        if (*p == '\\' || *p == '/') *p = '_';
}

static handle *new_handle(int type, int fd)
{
    handle *h = calloc(1, sizeof(handle));
    h->type = type;
    h->fd = fd;
    h->slot = -1;
    return h;
}

static int alive(int pid) { return pid > 0 && (kill(pid, 0) == 0 || errno != ESRCH); }

/* Creates (or opens) the named event/mutex and enters this process among its holders. */
static handle *open_obj(int type, const char *name, int manual, int state)
{
    char path[300];
    int fd = -1;
    shm_name(name ? name : "", path, sizeof path);
    if (name && (fd = shm_open(path, O_RDWR | O_CREAT, 0666)) < 0) { last_error = 5; return NULL; }
    if (fd >= 0) { fchmod(fd, 0666); ftruncate(fd, sizeof(shared_obj)); }
    shared_obj *o = mmap(NULL, sizeof(shared_obj), PROT_READ | PROT_WRITE, fd < 0 ? MAP_SHARED | MAP_ANONYMOUS : MAP_SHARED, fd, 0);
    if (o == MAP_FAILED) { if (fd >= 0) close(fd); last_error = 5; return NULL; }
    int held = 0, slot = -1;
    for (int i = 0; i < HOLDERS; i++) {
        int pid = __atomic_load_n(&o->holders[i], __ATOMIC_SEQ_CST);
        if (alive(pid)) held = 1;
        else if (slot < 0 && __atomic_compare_exchange_n(&o->holders[i], &pid, getpid(), 0, __ATOMIC_SEQ_CST, __ATOMIC_SEQ_CST)) slot = i;
    }
    if (!held) { /* no live holder: the object is new, as Windows would make it */
        o->manual = manual; o->owner = 0;
        __atomic_store_n(&o->state, state, __ATOMIC_SEQ_CST);
        last_error = 0;
    } else
        last_error = 183; /* ERROR_ALREADY_EXISTS */
    handle *h = new_handle(type, fd);
    h->obj = o;
    h->slot = slot;
    return h;
}

uint32_t WaitForSingleObject(void *hv, uint32_t ms);
static void wake(shared_obj *o) { syscall(SYS_futex, &o->state, FUTEX_WAKE, INT_MAX, NULL, NULL, 0); }

void *CreateEvent(void *sa, int manual, int initial, const char *name) { return open_obj(H_EVENT, name, manual, initial); }
/* A mutex is free while its state is 1; it remembers its owner process. */
void *CreateMutex(void *sa, int initialOwner, const char *name)
{
    handle *h = open_obj(H_MUTEX, name, 0, 1);
    if (h && initialOwner) WaitForSingleObject(h, INFINITE);
    return h;
}

static int set_state(void *hv, int state)
{
    handle *h = hv;
    if (!h || (h->type != H_EVENT && h->type != H_MUTEX)) { last_error = 6; return 0; }
    if (h->type == H_MUTEX) h->obj->owner = 0;
    __atomic_store_n(&h->obj->state, state, __ATOMIC_SEQ_CST);
    if (state) wake(h->obj);
    return 1;
}
int SetEvent(void *h) { return set_state(h, 1); }
int ResetEvent(void *h) { return set_state(h, 0); }
int ReleaseMutex(void *h) { return set_state(h, 1); }

static uint32_t wait_process(handle *h, uint32_t ms)
{
    for (uint32_t waited = 0; !h->exited; waited += 10) {
        int status;
        if (waitpid(h->pid, &status, WNOHANG) != 0) { h->exited = 1; break; }
        if (ms != INFINITE && waited >= ms) return WAIT_TIMEOUT;
        usleep(10000);
    }
    return WAIT_OBJECT_0;
}

static long long now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000LL + t.tv_nsec / 1000000;
}

uint32_t WaitForSingleObject(void *hv, uint32_t ms)
{
    handle *h = hv;
    if (!h) { last_error = 6; return WAIT_FAILED; }
    if (h->type == H_PROCESS) return wait_process(h, ms);
    if (h->type != H_EVENT && h->type != H_MUTEX) { last_error = 6; return WAIT_FAILED; }
    shared_obj *o = h->obj;
    long long end = now_ms() + ms;
    for (;;) {
        int one = 1;
        if (o->manual ? __atomic_load_n(&o->state, __ATOMIC_SEQ_CST) == 1
                      : __atomic_compare_exchange_n(&o->state, &one, 0, 0, __ATOMIC_SEQ_CST, __ATOMIC_SEQ_CST)) {
            if (h->type == H_MUTEX) o->owner = getpid();
            return WAIT_OBJECT_0;
        }
        int owner = o->owner;
        if (h->type == H_MUTEX && owner && !alive(owner) && __atomic_compare_exchange_n(&o->owner, &owner, getpid(), 0, __ATOMIC_SEQ_CST, __ATOMIC_SEQ_CST))
            return WAIT_OBJECT_0; /* abandoned by a process that ended */
        long long left = ms == INFINITE ? 100 : end - now_ms();
        if (left <= 0) return WAIT_TIMEOUT;
        if (left > 100) left = 100; /* wake now and then to see a dead owner */
        struct timespec ts = { left / 1000, (left % 1000) * 1000000 };
        syscall(SYS_futex, &o->state, FUTEX_WAIT, 0, &ts, NULL, 0);
    }
}

/* hFile is always INVALID_HANDLE_VALUE (paging file backed) in the callers. */
void *CreateFileMapping(uint32_t hFile, void *sa, uint32_t protect, uint32_t sizeHigh, uint32_t sizeLow, const char *name)
{
    char path[300];
    shm_name(name, path, sizeof path);
    int fd = shm_open(path, O_RDWR | O_CREAT, 0666);
    if (fd < 0) { last_error = 5; return NULL; }
    fchmod(fd, 0666);
    struct stat st;
    off_t size = ((off_t)sizeHigh << 32) | sizeLow;
    if (fstat(fd, &st) == 0 && st.st_size < size) ftruncate(fd, size);
    return new_handle(H_MAPPING, fd);
}

void *OpenFileMapping(uint32_t access, int inherit, const char *name)
{
    char path[300];
    shm_name(name, path, sizeof path);
    int fd = shm_open(path, O_RDWR, 0666);
    if (fd < 0) { last_error = 2; return NULL; }
    return new_handle(H_MAPPING, fd);
}

/* Views remember their length for UnmapViewOfFile. */
static struct { void *addr; size_t len; } views[64];

void *MapViewOfFile(void *hv, uint32_t access, uint32_t offHigh, uint32_t offLow, uint32_t bytes)
{
    handle *h = hv;
    struct stat st;
    if (!h || h->type != H_MAPPING || fstat(h->fd, &st) != 0) { last_error = 6; return NULL; }
    size_t len = bytes ? bytes : (size_t)st.st_size;
    void *p = mmap(NULL, len, PROT_READ | PROT_WRITE, MAP_SHARED, h->fd, ((off_t)offHigh << 32) | offLow);
    if (p == MAP_FAILED) { last_error = 8; return NULL; }
    for (int i = 0; i < 64; i++)
        if (!views[i].addr) { views[i].addr = p; views[i].len = len; break; }
    return p;
}

int UnmapViewOfFile(void *addr)
{
    for (int i = 0; i < 64; i++)
        if (views[i].addr == addr) { munmap(addr, views[i].len); views[i].addr = NULL; return 1; }
    return 0;
}

int CloseHandle(void *hv)
{
    handle *h = hv;
    if (!h) return 0;
    if (h->obj) {
        if (h->slot >= 0) __atomic_store_n(&h->obj->holders[h->slot], 0, __ATOMIC_SEQ_CST);
        munmap(h->obj, sizeof(shared_obj));
    }
    if (h->fd >= 0 && h->type != H_PROCESS) close(h->fd);
    free(h);
    return 1;
}

/* Blocks are handed out as slot numbers (1 to 256), which LocalFree takes back. */
static void *blocks[256];
uint32_t LocalAlloc(uint32_t flags, uint32_t bytes)
{
    for (int i = 0; i < 256; i++)
        if (!blocks[i]) { blocks[i] = calloc(1, bytes ? bytes : 1); return (uint32_t)i + 1; }
    last_error = 8;
    return 0;
}
uint32_t LocalFree(void *mem)
{
    uintptr_t i = (uintptr_t)mem - 1;
    if (i < 256) { free(blocks[i]); blocks[i] = NULL; }
    return 0;
}

/* Objects here are open to every user: the DACL that the callers give is not checked, so the descriptor needs nothing. */
int InitializeSecurityDescriptor(void *sd, uint32_t revision) { return 1; }
int SetSecurityDescriptorDacl(void *sd, int present, void *dacl, int defaulted) { return 1; }

typedef struct { void *hProcess; void *hThread; int32_t processId; int32_t threadId; } PROCESS_INFORMATION;

/* Runs the command line through /bin/sh (its "quoted path" args form reads the same there). */
int CreateProcess(const char *image, const char *cmdLine, void *pa, void *ta, int inherit, int flags,
                  void *env, const char *dir, void *si, PROCESS_INFORMATION *pi)
{
    pid_t pid = fork();
    if (pid < 0) { last_error = 8; return 0; }
    if (pid == 0) {
        if (dir) chdir(dir);
        if (image && !cmdLine) execl(image, image, (char *)NULL);
        else execl("/bin/sh", "sh", "-c", cmdLine, (char *)NULL);
        _exit(127);
    }
    handle *h = new_handle(H_PROCESS, -1);
    h->pid = pid;
    pi->hProcess = h;
    pi->hThread = NULL;
    pi->processId = pid;
    pi->threadId = pid;
    return 1;
}

/* No power management here: remembers and returns the previous state, as the caller restores it. */
static uint32_t execution_state = 0x80000000u; /* ES_CONTINUOUS */
uint32_t SetThreadExecutionState(uint32_t flags)
{
    uint32_t previous = execution_state;
    execution_state = flags;
    return previous;
}
