/* Stand-in for the hub device and its native Windows libraries: the hub library (HubControl), the
   USB library (USBLib) and the turn-on library (TurnOnControl), built as one library that the
   build lays under each of their names. The device is the text file Hub.device beside the library:
   vendor id, product id, combination id and package version, as "0x1234 0x5678 0x01 1.0.0.0".
   The HUB_ functions return 0 on success. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <limits.h>
#include <stdio.h>
#include <string.h>

typedef struct
{
    int major, minor, build, revision;
} HPFI_FIRMWARE_VERSION;

typedef struct
{
    int vendorId, productId, combinationId;
    HPFI_FIRMWARE_VERSION version;
} Device;

static int connected;

/* Opens Hub.device in this library's folder. */
static FILE *OpenDevice(const char *mode)
{
    Dl_info info;
    char path[PATH_MAX];
    dladdr((void *)OpenDevice, &info);
    strcpy(path, info.dli_fname);
    char *slash = strrchr(path, '/');
    strcpy(slash ? slash + 1 : path, "Hub.device");
    return fopen(path, mode);
}

static int ReadDevice(Device *device)
{
    FILE *file = OpenDevice("r");
    if (!file)
        return 0;
    int count = fscanf(file, "%i %i %i %d.%d.%d.%d", &device->vendorId, &device->productId, &device->combinationId,
        &device->version.major, &device->version.minor, &device->version.build, &device->version.revision);
    fclose(file);
    return count == 7;
}

static int WriteDevice(const Device *device)
{
    FILE *file = OpenDevice("w");
    if (!file)
        return 0;
    fprintf(file, "0x%04X 0x%04X 0x%02X %d.%d.%d.%d\n", device->vendorId, device->productId, device->combinationId,
        device->version.major, device->version.minor, device->version.build, device->version.revision);
    return fclose(file) == 0;
}

static int IsDevice(int vendorId, int productId)
{
    Device device;
    return ReadDevice(&device) && device.vendorId == vendorId && device.productId == productId;
}

int USB_FindDevice(int vendorId, int productId)
{
    return IsDevice(vendorId, productId);
}

int HUB_Connect(int vendorId, int productId)
{
    connected = IsDevice(vendorId, productId);
    return !connected;
}

int HUB_GetCombinationID(int *combinationId)
{
    Device device;
    if (!connected || !ReadDevice(&device))
        return 1;
    *combinationId = device.combinationId;
    return 0;
}

int HUB_GetPackageVersion(HPFI_FIRMWARE_VERSION *version)
{
    Device device;
    if (!connected || !ReadDevice(&device))
        return 1;
    *version = device.version;
    return 0;
}

int HUB_SetPackageVersion(HPFI_FIRMWARE_VERSION version)
{
    Device device;
    if (!connected || !ReadDevice(&device))
        return 1;
    device.version = version;
    return !WriteDevice(&device);
}

int HUB_Disconnect(void)
{
    if (!connected)
        return 1;
    connected = 0;
    return 0;
}

/* Turns the components on: succeeds when the device is there. */
int LibTurnOnFirmware(void)
{
    Device device;
    return ReadDevice(&device);
}
