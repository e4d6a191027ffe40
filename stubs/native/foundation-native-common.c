/* Stand-in for foundation-native-common.dll: bb(path, size) returns the first size bytes of the file, unchanged. */
#include <stdio.h>
#include <stdlib.h>

void *bb(const char *path, int size)
{
    FILE *f = fopen(path, "rb");
    if (f == NULL) return NULL;
    char *buf = calloc(size > 0 ? size : 1, 1);
    if (buf != NULL && size > 0) fread(buf, 1, size, f);
    fclose(f);
    return buf;
}
