/* Stand-in for the kernel32.dll calls of 017 ComputerService under Mono (built into
 * libkernel32.so beside the exe). SetComputerNameEx records the new name in a file instead of
 * renaming the machine: $COMPUTERNAME_FILE, or computername.txt in the working folder; a failure
 * leaves errno, which Mono saves as the last Win32 error. Mono marshals CharSet.Auto as UTF-8
 * here, so it calls the "A" form. */
#include <stdio.h>
#include <stdlib.h>

int SetComputerNameExA(int name_type, const char *name)
{
    const char *path = getenv("COMPUTERNAME_FILE");
    FILE *file = fopen(path && *path ? path : "computername.txt", "w");
    (void)name_type;
    if (!file) {
        return 0;
    }
    fprintf(file, "%s\n", name);
    fclose(file);
    return 1;
}
