/* Stand-in for kernel32.dll off Windows: the three calls with which UnmanagedLibHelper loads the
   hub, USB and turn-on libraries, handed on to dlopen, dlsym and dlclose. Under Mono,
   NORSAVEX.Core.dll.config maps kernel32.dll to this library. */
#include <dlfcn.h>

void *LoadLibrary(const char *path)
{
    return dlopen(path, RTLD_NOW);
}

void *GetProcAddress(void *lib, const char *funcName)
{
    return dlsym(lib, funcName);
}

/* Nonzero on success, as FreeLibrary. */
int FreeLibrary(void *lib)
{
    return dlclose(lib) == 0;
}
