/*
 * Stand-in for the Win32 calls ApplicationLoader makes (kernel32, wtsapi32, advapi32, userenv),
 * and only those, so the agent can start programs "in the console session" on Linux.
 * One source, built into libkernel32.so, libwtsapi32.so, libadvapi32.so and libuserenv.so.
 * The console session is this process's session, its user token is this process's user, and
 * CreateProcessAsUserW splits the command line on spaces and starts it with posix_spawnp, so
 * "cmd.exe" is found on PATH. A failed call returns FALSE and leaves the reason in errno.
 */
#include <errno.h>
#include <spawn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef int BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;
typedef void *HANDLE;

typedef struct {
    HANDLE hProcess;
    HANDLE hThread;
    DWORD dwProcessId;
    DWORD dwThreadId;
} PROCESS_INFORMATION;

extern char **environ;

DWORD WTSGetActiveConsoleSessionId(void)
{
    return (DWORD)getsid(0);
}

/* A handle is never 0, so the token of user u is u + 1. */
BOOL WTSQueryUserToken(DWORD sessionId, HANDLE *token)
{
    if (getsid(0) != (pid_t)sessionId) {
        errno = ENOENT;
        return 0;
    }
    *token = (HANDLE)(uintptr_t)(getuid() + 1);
    return 1;
}

BOOL DuplicateTokenEx(HANDLE existingToken, DWORD desiredAccess, void *tokenAttributes,
                      int impersonationLevel, int tokenType, HANDLE *newToken)
{
    *newToken = existingToken;
    return 1;
}

BOOL CreateEnvironmentBlock(void **environment, HANDLE token, BOOL inherit)
{
    *environment = environ;
    return 1;
}

BOOL DestroyEnvironmentBlock(void *environment)
{
    return 1;
}

BOOL CloseHandle(HANDLE handle)
{
    return 1;
}

/* UTF-16 to UTF-8, characters of the basic plane only. */
static char *to_utf8(const WCHAR *text)
{
    size_t length = 0;
    while (text[length]) {
        length++;
    }
    char *out = malloc(length * 3 + 1), *p = out;
    for (const WCHAR *c = text; *c; c++) {
        if (*c < 0x80) {
            *p++ = (char)*c;
        } else if (*c < 0x800) {
            *p++ = (char)(0xC0 | (*c >> 6));
            *p++ = (char)(0x80 | (*c & 0x3F));
        } else {
            *p++ = (char)(0xE0 | (*c >> 12));
            *p++ = (char)(0x80 | ((*c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (*c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

BOOL CreateProcessAsUserW(HANDLE token, const WCHAR *applicationName, WCHAR *commandLine,
                          void *processAttributes, void *threadAttributes, BOOL inheritHandles,
                          DWORD creationFlags, void *environment, const WCHAR *currentDirectory,
                          void *startupInfo, PROCESS_INFORMATION *processInformation)
{
    char *line = to_utf8(commandLine);
    char *argv[64];
    int argc = 0;
    for (char *rest, *word = strtok_r(line, " ", &rest); word && argc < 63; word = strtok_r(NULL, " ", &rest)) {
        argv[argc++] = word;
    }
    argv[argc] = NULL;

    pid_t pid;
    int error = argc ? posix_spawnp(&pid, argv[0], NULL, NULL, argv, environment) : EINVAL;
    free(line);
    if (error) {
        errno = error;
        return 0;
    }
    processInformation->hProcess = (HANDLE)(uintptr_t)pid;
    processInformation->hThread = (HANDLE)(uintptr_t)pid;
    processInformation->dwProcessId = (DWORD)pid;
    processInformation->dwThreadId = (DWORD)pid;
    return 1;
}
