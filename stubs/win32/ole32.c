/* Stand-in for ole32.dll's CoCreateInstance under Mono, for 013 NetworkService's sharing manager
 * (HNetCfg.HNetShare, CLSID 5C63C1AD-3956-4FF8-8486-40034758315B), which NetworkUtil creates
 * through Activator.CreateInstance. Mono's own COM interop imports ole32.dll from mscorlib, so it
 * looks for libole32.so in its own folders and on LD_LIBRARY_PATH, not beside the exe: runs put
 * the exe's folder there. Any other class is not registered.
 * The manager is created, but it cannot list connections: Mono has no marshaler for the
 * collection's enumerator (EnumeratorToEnumVariantMarshaler) and aborts the process when it meets
 * one, so EnumEveryConnection answers E_NOTIMPL, which the caller gets as a COMException. */
#include <stdint.h>
#include <string.h>

#define S_OK 0
#define E_NOTIMPL ((int32_t)0x80004001)
#define E_POINTER ((int32_t)0x80004003)
#define REGDB_E_CLASSNOTREG ((int32_t)0x80040154)

typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;
typedef struct { void **vtable; } Object;

static const GUID sharing_manager = { 0x5C63C1AD, 0x3956, 0x4FF8, { 0x84, 0x86, 0x40, 0x03, 0x47, 0x58, 0x31, 0x5B } };

/* IUnknown: the manager is static, so every interface is the object itself. */
static int32_t query_interface(Object *self, const GUID *iid, void **result)
{
    (void)iid;
    if (!result) {
        return E_POINTER;
    }
    *result = self;
    return S_OK;
}

static uint32_t add_ref(Object *self) { (void)self; return 1; }
static uint32_t release(Object *self) { (void)self; return 1; }
static int32_t not_implemented(void) { return E_NOTIMPL; }

/* INetSharingManager (dual): IUnknown, IDispatch, then its own members; none is implemented. */
static void *manager_vtable[] = { query_interface, add_ref, release,
    not_implemented, not_implemented, not_implemented, not_implemented,
    not_implemented, not_implemented, not_implemented, not_implemented, not_implemented, not_implemented };
static Object manager = { manager_vtable };

int32_t CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **result)
{
    (void)outer; (void)context; (void)iid;
    if (!result) {
        return E_POINTER;
    }
    *result = NULL;
    if (memcmp(clsid, &sharing_manager, sizeof(GUID)) != 0) {
        return REGDB_E_CLASSNOTREG;
    }
    *result = &manager;
    return S_OK;
}
