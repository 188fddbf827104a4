/* Stand-in for the Windows loader in kernel32.dll: LoadLibrary, GetProcAddress and
 * FreeLibrary over dlopen, dlsym and dlclose, so that WinTabInvoker.LoadWinTab runs
 * under Mono on Linux. Not the real kernel32. */
#include <dlfcn.h>
#include <stdint.h>

/* The name arrives as UTF-16 (CharSet.Unicode); module names are ASCII. */
void *LoadLibrary(const uint16_t *name)
{
    char path[1024];
    int i;
    for (i = 0; name[i] && i < (int)sizeof path - 1; i++)
        path[i] = (char)name[i];
    path[i] = 0;
    return dlopen(path, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *name)
{
    return dlsym(module, name);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
