/* Stand-in for Windows' kernel32.dll (LoadLibrary, GetProcAddress, FreeLibrary, SetStdHandle) for Mono on Linux. */
#include <dlfcn.h>

void *LoadLibrary(const char *path) { return dlopen(path, RTLD_NOW); }

void *GetProcAddress(void *module, const char *name) { return dlsym(module, name); }

int FreeLibrary(void *module) { return dlclose(module) == 0; }

int SetStdHandle(int device, void *handle) { (void)device; (void)handle; return 1; }
