/*
 * STAND-IN for the Windows HID API (kernel32.dll, hid.dll, setupapi.dll), which Linux lacks.
 * Mono maps those DLLs to this library (see src/FWUpdate/App.config). It exports the functions
 * that FwUpdate.HID_API declares and the project calls, and acts as ONE simulated HID bootloader
 * device, VID 0x1234, PID 0x0001, reached through the interface path DEVICE_PATH below.
 * The device takes each output report and answers the next input report read with
 * report ID 0, then 0x20 0x20, or 0xFF 0xFF when the report held only zeros (an empty DLD
 * line), which it refuses; a read with nothing written before it fails.
 * Feature report 6 answers with byte 2 non-zero once report 6 was set with byte 1 = 1.
 * BOOL results are 4-byte ints, as Mono marshals a DllImport bool.
 */
#include <stdint.h>
#include <string.h>

#define DEVICE_PATH "\\\\?\\hid#vid_1234&pid_0001#fwupdate#{4d1e55b2-f16f-11cf-88cb-001111000030}"
#define DEVICE_VID 0x1234
#define DEVICE_PID 0x0001
#define REPORT_LENGTH 65 /* report ID + 64 bytes */

#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define DEVICE_HANDLE ((intptr_t)0x4844)
#define EVENT_HANDLE ((intptr_t)0x4845)
#define DEVINFO_HANDLE ((intptr_t)0x4846)
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_INSUFFICIENT_BUFFER 122
#define HIDP_STATUS_SUCCESS 0x00110000

typedef struct { uint32_t ReadIntervalTimeout, ReadTotalTimeoutMultiplier, ReadTotalTimeoutConstant,
                 WriteTotalTimeoutMultiplier, WriteTotalTimeoutConstant; } COMMTIMEOUTS;
typedef struct { uint16_t Usage, UsagePage, InputReportByteLength, OutputReportByteLength,
                 FeatureReportByteLength, Reserved[17], Counts[10]; } HIDP_CAPS;
#pragma pack(push, 1)
typedef struct { uint32_t Size; uint16_t VendorID, ProductID, VersionNumber; } HIDD_ATTRIBUTES;
#pragma pack(pop)
typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;

static int g_open;          /* the device handle is open */
static int g_replyPending;  /* an output report waits for its reply */
static int g_refused;       /* the last output report held only zeros */
static int g_featureArmed;  /* feature report 6 was set with byte 1 = 1 */
static int g_lastError;

static int fail(int error) { g_lastError = error; return 0; }
static int is_device(intptr_t h) { return h == DEVICE_HANDLE && g_open; }

/* kernel32.dll */
int16_t GetLastError(void) { return (int16_t)g_lastError; }

intptr_t CreateEvent(void *attributes, int manualReset, int initialState, const char *name)
{
    return EVENT_HANDLE;
}

intptr_t CreateFile(const char *name, uint32_t access, uint32_t shareMode, uint32_t security,
                    uint32_t creation, uint32_t attributes, uint32_t templateFile)
{
    if (name == NULL || strcmp(name, DEVICE_PATH) != 0)
    {
        g_lastError = ERROR_FILE_NOT_FOUND;
        return INVALID_HANDLE_VALUE;
    }
    g_open = 1;
    g_replyPending = 0;
    g_lastError = 0;
    return DEVICE_HANDLE;
}

int CloseHandle(intptr_t h)
{
    if (h == EVENT_HANDLE)
        return 1;
    if (!is_device(h))
        return fail(ERROR_INVALID_HANDLE);
    g_open = 0;
    return 1;
}

int SetCommTimeouts(intptr_t h, COMMTIMEOUTS *timeouts)
{
    return is_device(h) ? 1 : fail(ERROR_INVALID_HANDLE);
}

int WriteFile(intptr_t h, const uint8_t *buffer, uint32_t count, uint32_t *written, void *overlapped)
{
    if (!is_device(h))
        return fail(ERROR_INVALID_HANDLE);
    g_replyPending = 1;
    g_refused = 1;
    for (uint32_t i = 1; i < count; i++)
        if (buffer[i] != 0)
            g_refused = 0;
    *written = count;
    return 1;
}

int ReadFile(intptr_t h, uint8_t *buffer, uint32_t count, uint32_t *read, void *overlapped)
{
    *read = 0;
    if (!is_device(h) || !g_replyPending || count < 3)
        return fail(ERROR_INVALID_HANDLE);
    g_replyPending = 0;
    memset(buffer, 0, count);
    buffer[1] = g_refused ? 0xFF : 0x20;
    buffer[2] = g_refused ? 0xFF : 0x20;
    *read = count < REPORT_LENGTH ? count : REPORT_LENGTH;
    return 1;
}

/* hid.dll */
void HidD_GetHidGuid(GUID *guid)
{
    static const GUID hid = { 0x4d1e55b2, 0xf16f, 0x11cf, { 0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };
    *guid = hid;
}

int HidD_GetPreparsedData(intptr_t h, intptr_t *preparsed)
{
    if (!is_device(h))
        return fail(ERROR_INVALID_HANDLE);
    *preparsed = DEVICE_HANDLE;
    return 1;
}

int HidD_FreePreparsedData(intptr_t preparsed)
{
    return preparsed == DEVICE_HANDLE;
}

int HidP_GetCaps(intptr_t preparsed, HIDP_CAPS *caps)
{
    memset(caps, 0, sizeof(*caps));
    caps->InputReportByteLength = REPORT_LENGTH;
    caps->OutputReportByteLength = REPORT_LENGTH;
    caps->FeatureReportByteLength = 8;
    return HIDP_STATUS_SUCCESS;
}

int HidD_FlushQueue(intptr_t h)
{
    if (!is_device(h))
        return fail(ERROR_INVALID_HANDLE);
    g_replyPending = 0;
    return 1;
}

int HidD_GetAttributes(intptr_t h, HIDD_ATTRIBUTES *attributes)
{
    if (!is_device(h))
        return fail(ERROR_INVALID_HANDLE);
    attributes->VendorID = DEVICE_VID;
    attributes->ProductID = DEVICE_PID;
    attributes->VersionNumber = 1;
    return 1;
}

int HidD_SetFeature(intptr_t h, const uint8_t *report, int32_t length)
{
    if (!is_device(h) || length < 2)
        return fail(ERROR_INVALID_HANDLE);
    if (report[0] == 6)
        g_featureArmed = report[1] == 1;
    return 1;
}

int HidD_GetFeature(intptr_t h, uint8_t *report, int32_t length)
{
    if (!is_device(h) || length < 3 || report[0] != 6)
        return fail(ERROR_INVALID_HANDLE);
    memset(report + 1, 0, length - 1);
    report[2] = g_featureArmed ? 1 : 0;
    return 1;
}

/* setupapi.dll: one device info set that lists the one device */
intptr_t SetupDiGetClassDevs(GUID *classGuid, void *enumerator, void *parent, int32_t flags)
{
    return DEVINFO_HANDLE;
}

int SetupDiEnumDeviceInterfaces(intptr_t set, uint32_t infoData, GUID *classGuid, uint32_t index,
                                uint8_t *interfaceData)
{
    if (set != DEVINFO_HANDLE || index > 0)
        return fail(ERROR_NO_MORE_ITEMS);
    memcpy(interfaceData + 4, classGuid, sizeof(GUID));
    return 1;
}

/* The detail is a 4-byte cbSize, then the ANSI path and its '\0'. */
int SetupDiGetDeviceInterfaceDetail(intptr_t set, void *interfaceData, uint8_t *detail,
                                    int32_t detailSize, int32_t *requiredSize, void *infoData)
{
    int32_t size = 4 + (int32_t)sizeof(DEVICE_PATH);
    if (requiredSize != NULL)
        *requiredSize = size;
    if (set != DEVINFO_HANDLE)
        return fail(ERROR_INVALID_HANDLE);
    if (detail == NULL || detailSize < size)
        return fail(ERROR_INSUFFICIENT_BUFFER);
    memcpy(detail + 4, DEVICE_PATH, sizeof(DEVICE_PATH));
    return 1;
}

int SetupDiDestroyDeviceInfoList(intptr_t set)
{
    return set == DEVINFO_HANDLE ? 1 : 0;
}
