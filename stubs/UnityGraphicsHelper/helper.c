/* Stand-in for the native D3D11 graphics helper the mod loads (UnityGraphicsHelper); plain C.
 * There is no GPU here: the device is a fake non-null pointer and copies are only counted. */
#include <stdio.h>

#define EXPORT __attribute__((visibility("default")))

static char fake_device;
static long copies;

/* The ID3D11Device* the mod hands to the OpenXR session binding. */
EXPORT void* GetD3D11Device_Internal(void) { return &fake_device; }

/* Immediate CopyResource(dst, src); logged for the first copy only. */
EXPORT void DirectCopyResource_Internal(void* dst, void* src)
{
    if (copies++ == 0) {
        printf("[gfx] first DirectCopyResource (%s dst, %s src)\n", dst ? "non-null" : "null", src ? "non-null" : "null");
        fflush(stdout);
    }
}
