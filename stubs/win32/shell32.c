/*
 * Stand-in for the Windows shell library (shell32.dll) on a machine that is not Windows.
 * Built as libshell32.so, which Mono's DllImport finds for "shell32.dll" next to the assembly.
 * It holds only the two calls that WinAPI imports.
 */
#include <spawn.h>
#include <string.h>

extern char **environ;

/* Opens the file or URL with xdg-open without waiting for it. Returns a value above 32,
 * Windows' sign of success, or 0 when xdg-open cannot be started. */
long ShellExecute(void *hwnd, const char *operation, const char *file, const char *parameters,
                  const char *directory, int show)
{
    pid_t pid;
    char *argv[] = { "xdg-open", (char *)file, NULL };
    if (file == NULL || posix_spawnp(&pid, "xdg-open", NULL, NULL, argv, environ) != 0)
        return 0;
    return 42;
}

#define CSIDL_SYSTEM 0x29

/* Writes this machine's system library folder for CSIDL_SYSTEM; any other folder fails. */
int SHGetSpecialFolderPath(void *hwnd, char *path, int folder, int create)
{
    if (folder != CSIDL_SYSTEM)
        return 0;
    strcpy(path, "/usr/lib");
    return 1;
}
