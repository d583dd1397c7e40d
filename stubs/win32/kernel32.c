/*
 * Stand-in for the Windows kernel library (kernel32.dll) on a machine that is not Windows.
 * Built as libkernel32.so, which Mono's DllImport finds for "kernel32.dll" next to the assembly.
 * It holds only the call that WinAPI imports.
 */
#include <dlfcn.h>

/* Loads a shared library and returns its handle, or NULL when it cannot be loaded. */
void *LoadLibrary(const char *path)
{
    return dlopen(path, RTLD_NOW);
}
