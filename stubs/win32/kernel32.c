/* Stand-in for the kernel32.dll calls of 017 ComputerService under Mono (built into
 * libkernel32.so beside the exe). SetComputerNameEx records the new name in a file instead of
 * renaming the machine: $COMPUTERNAME_FILE, or computername.txt in the working folder. Mono
 * marshals CharSet.Auto as UTF-8 here, so it calls the "A" form. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

static uint32_t last_error;

int SetComputerNameExA(int name_type, const char *name)
{
    const char *path = getenv("COMPUTERNAME_FILE");
    FILE *file = fopen(path && *path ? path : "computername.txt", "w");
    (void)name_type;
    if (!file) {
        last_error = (uint32_t)errno;
        return 0;
    }
    fprintf(file, "%s\n", name);
    fclose(file);
    last_error = 0;
    return 1;
}

uint32_t GetLastError(void)
{
    return last_error;
}
