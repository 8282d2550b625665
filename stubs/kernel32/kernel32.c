/*
 * kernel32.c - a stand-in for the two Windows library-loading calls the .NET wrapper imports from
 * "kernel32" (NativeMethods.LoadLibrary / FreeLibrary), over dlopen/dlclose, built as
 * libkernel32.so for Linux builds and tests.
 */
#include <dlfcn.h>
#include <stddef.h>

/* Loads a shared object by path; NULL on failure. */
void *LoadLibrary(const char *path)
{
    return path ? dlopen(path, RTLD_NOW | RTLD_GLOBAL) : NULL;
}

/* The same function under its ANSI name, which the runtime may look up for CharSet.Ansi. */
void *LoadLibraryA(const char *path) __attribute__((alias("LoadLibrary")));

/* Unloads a module; nonzero on success, like the Win32 BOOL. */
int FreeLibrary(void *module)
{
    return module != NULL && dlclose(module) == 0;
}
