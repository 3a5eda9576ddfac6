/*
 * Stand-in for the Windows DLL advapi32.dll on machines without Windows: the registry calls the DNS
 * watcher (DnsChangeWatcherWin) makes. Windows keeps the interfaces' name servers under
 * HKLM\SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces; here the stand-ins of WMI and
 * netsh keep them in the file $STUBS_STATE_DIR/dns (default folder /tmp/teldavik-stubs), which they
 * write whole (temp file + rename). So a change notification for that key waits until that file
 * changes. Other keys are missing, as on Windows. Synchronous notification only (the watcher's call).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>
#include <dlfcn.h>
#include <sys/stat.h>
#include <time.h>

typedef int32_t LONG;
typedef uint32_t DWORD;
typedef int32_t BOOL;
typedef uintptr_t HKEY;
typedef uint16_t WCHAR; /* Windows' wide characters are UTF-16 */

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_OPERATION_ABORTED 995
#define HKEY_LOCAL_MACHINE 0x80000002u
/* the one key that exists here */
#define INTERFACES_KEY ((HKEY)0x7e570001)

static const char interfacesPath[] = "SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Interfaces";

/* what the state file looks like at one moment */
struct snapshot
{
    int exists;
    ino_t ino;
    struct timespec mtime;
    char *content;
    size_t size;
};

static void stateFile(char *path, size_t len)
{
    const char *dir = getenv("STUBS_STATE_DIR");
    snprintf(path, len, "%s/dns", (dir && *dir) ? dir : "/tmp/teldavik-stubs");
}

static void takeSnapshot(const char *path, struct snapshot *s)
{
    struct stat st;
    FILE *f;
    memset(s, 0, sizeof(*s));
    if (stat(path, &st) != 0)
        return;
    s->exists = 1;
    s->ino = st.st_ino;
    s->mtime = st.st_mtim;
    f = fopen(path, "rb");
    if (f == NULL)
        return;
    s->content = malloc(st.st_size + 1);
    s->size = fread(s->content, 1, st.st_size, f);
    fclose(f);
}

static int differs(const struct snapshot *a, const struct snapshot *b)
{
    return a->exists != b->exists || a->ino != b->ino
        || a->mtime.tv_sec != b->mtime.tv_sec || a->mtime.tv_nsec != b->mtime.tv_nsec
        || a->size != b->size || (a->size > 0 && memcmp(a->content, b->content, a->size) != 0);
}

/* registry paths are case-insensitive; the key's name is plain ASCII */
static int isInterfacesPath(const WCHAR *subKey)
{
    size_t i;
    if (subKey == NULL)
        return 0;
    for (i = 0; interfacesPath[i] != 0; i++)
    {
        if (subKey[i] > 127 || tolower(subKey[i]) != tolower(interfacesPath[i]))
            return 0;
    }
    return subKey[i] == 0;
}

LONG RegOpenKeyExW(HKEY hKey, const WCHAR *lpSubKey, DWORD ulOptions, DWORD samDesired, HKEY *phkResult)
{
    if ((uint32_t)hKey == HKEY_LOCAL_MACHINE && isInterfacesPath(lpSubKey))
    {
        *phkResult = INTERFACES_KEY;
        return ERROR_SUCCESS;
    }
    *phkResult = 0;
    return ERROR_FILE_NOT_FOUND;
}

/* Mono runs a callback of the waiting thread's when it stops that thread (Thread.Abort, an AppDomain
 * unload, the end of the program); a wait in native code that doesn't hook in keeps the program from
 * ending. Looked up at run time, so the library has no link to Mono. */
typedef void (*InstallInterrupt)(void (*callback)(void *data), void *data, int *interrupted);
typedef void (*UninstallInterrupt)(int *interrupted);

static void abandon(void *data)
{
    *(volatile int *)data = 1;
}

/* The name servers are values of the interfaces' subkeys, so any write of the state file is a
 * change of the watched tree; returns when the file differs from how it was at the call, or with
 * ERROR_OPERATION_ABORTED when the waiting thread is stopped. */
LONG RegNotifyChangeKeyValue(HKEY hKey, BOOL bWatchSubtree, DWORD dwNotifyFilter, void *hEvent, BOOL fAsynchronous)
{
    char path[4096];
    struct snapshot before, now;
    struct timespec pause = { 0, 50 * 1000 * 1000 };
    volatile int abandoned = 0;
    int interrupted = 0;
    int changed = 0;
    InstallInterrupt install = (InstallInterrupt)dlsym(RTLD_DEFAULT, "mono_thread_info_install_interrupt");
    UninstallInterrupt uninstall = (UninstallInterrupt)dlsym(RTLD_DEFAULT, "mono_thread_info_uninstall_interrupt");
    if (hKey != INTERFACES_KEY)
        return ERROR_INVALID_HANDLE;
    if (install != NULL)
    {
        install(abandon, (void *)&abandoned, &interrupted);
        if (interrupted)
            return ERROR_OPERATION_ABORTED;
    }
    stateFile(path, sizeof(path));
    takeSnapshot(path, &before);
    while (!changed && !abandoned)
    {
        nanosleep(&pause, NULL);
        takeSnapshot(path, &now);
        changed = differs(&before, &now);
        free(now.content);
    }
    free(before.content);
    if (install != NULL)
        uninstall(&interrupted);
    return changed ? ERROR_SUCCESS : ERROR_OPERATION_ABORTED;
}

LONG RegCloseKey(HKEY hKey)
{
    return hKey == INTERFACES_KEY ? ERROR_SUCCESS : ERROR_INVALID_HANDLE;
}
