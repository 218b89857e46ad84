/*
 * Stand-in for the native Ixmeren device SDK (libixmeren) and the devices on its USB ports,
 * which cannot be had here. It keeps the SDK's state, lights the lamps on stdout, writes its log
 * to stderr, and plays the devices from text lines given to StubDevice_Input.
 */
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Layouts match the C# structs in GalveVel. */
typedef struct {
    uint16_t DeviceId, ProductId, VendorId;
    char *DeviceName, *UsbDevicePath, *ParentInstanceId;
    int ErrorStatus;
    bool IsDongleDevice;
    char *DongleName, *VariantType, *SerialNumber;
    bool IsInFirmwareUpdateMode;
    int DeviceConnectionType;
    uint32_t ConnectionId;
    uint16_t ParentDeviceId;
} Ixmeren_DeviceInfo;

typedef struct {
    bool BlockAllNetworkAccess;
    const char *BaseUrlCapabilities, *BaseUrlFw, *Proxy;
} ConfigParamsCloud;

typedef struct {
    ConfigParamsCloud *CloudConfigParams;
    const char *Reserved;
} ConfigParams;

typedef struct {
    char *DeviceName, *DeviceBTAddr;
    bool IsConnected;
} IxmerenPairedDevice;

typedef struct {
    int PairedDeviceCount;
    int SearchStatus;
    IxmerenPairedDevice *PairedDeviceInfo;
} IxmerenPairingList;

typedef void (*FirstScanForDevicesDoneFunc)(void);
typedef void (*DeviceAttachedFunc)(Ixmeren_DeviceInfo);
typedef void (*DeviceRemovedFunc)(uint16_t);
typedef void (*ButtonInDataRawHidFunc)(uint16_t, uint16_t, uint16_t, bool);
typedef void (*ButtonInDataTranslatedFunc)(uint16_t, int, bool);
typedef void (*BusylightFunc)(uint16_t, int);
typedef void (*PairingListFunc)(uint16_t, IxmerenPairingList *);
typedef void (*LogProgressFunc)(uint16_t, int, bool);
typedef void (*FirmwareProgressFunc)(uint16_t, int, int, uint16_t);
typedef void (*RemoteMmiFunc)(uint16_t, int, int);
typedef void (*BatteryStatusFunc)(uint16_t, int, bool, bool);
typedef void (*FocusChangeFunc)(bool);
typedef void (*CameraReadyFunc)(uint16_t);
typedef void (*CameraSmartTrackingOptFunc)(uint16_t, int);

#define MAX_DEVICES 128
enum { LAMP_RING = 1, LAMP_HOLD = 2, LAMP_OFF_HOOK = 4, LAMP_MUTE = 8 };

typedef struct {
    uint16_t id;
    char name[64];
    int lamps;
} StubDevice;

static char app_id[128];
static bool initialized, scanned, std_hid_events, linked, softphone_ready, in_focus;
static StubDevice devices[MAX_DEVICES];
static int device_count;

static FirstScanForDevicesDoneFunc on_first_scan_done;
static DeviceAttachedFunc on_attached;
static DeviceRemovedFunc on_removed;
static ButtonInDataRawHidFunc on_raw;
static ButtonInDataTranslatedFunc on_translated;
static BusylightFunc on_busylight;
static PairingListFunc on_pairing_list;
static LogProgressFunc on_log;
static FirmwareProgressFunc on_firmware;
static RemoteMmiFunc on_remote_mmi;
static BatteryStatusFunc on_battery;
static FocusChangeFunc on_focus;
static CameraReadyFunc on_camera_ready;
static CameraSmartTrackingOptFunc on_tracking;

static const char *text(const char *s) { return s ? s : ""; }

static char *copy(const char *s) { return s && *s ? strdup(s) : NULL; }

static StubDevice *find_device(int id)
{
    for (int i = 0; i < device_count; i++)
        if (devices[i].id == id)
            return &devices[i];
    return NULL;
}

/* The strings are the caller's to free with Ixmeren_FreeDeviceInfo. */
static Ixmeren_DeviceInfo device_info(const StubDevice *d)
{
    char serial[32];
    snprintf(serial, sizeof serial, "SN%05u", d->id);
    Ixmeren_DeviceInfo info = {0};
    info.DeviceId = d->id;
    info.ProductId = 0x0100 + d->id;
    info.VendorId = 0x6993;
    info.DeviceName = copy(d->name);
    info.SerialNumber = copy(serial);
    return info;
}

/* ---- Start and stop ---- */

void Ixmeren_SetAppID(const char *id)
{
    snprintf(app_id, sizeof app_id, "%s", text(id));
}

static void drop_callbacks(void)
{
    on_first_scan_done = NULL; on_attached = NULL; on_removed = NULL; on_raw = NULL;
    on_translated = NULL; on_busylight = NULL; on_pairing_list = NULL; on_log = NULL;
    on_firmware = NULL; on_remote_mmi = NULL; on_battery = NULL; on_focus = NULL;
    on_camera_ready = NULL; on_tracking = NULL;
}

bool Ixmeren_Initialize(FirstScanForDevicesDoneFunc first_scan_done, DeviceAttachedFunc attached,
                        DeviceRemovedFunc removed, ButtonInDataRawHidFunc raw,
                        ButtonInDataTranslatedFunc translated, const ConfigParams *config)
{
    if (!app_id[0]) {
        fprintf(stderr, "ixmeren: initialize refused, no app id\n");
        return false;
    }
    drop_callbacks();
    on_first_scan_done = first_scan_done; on_attached = attached; on_removed = removed;
    on_raw = raw; on_translated = translated;
    initialized = true;
    scanned = false;
    const ConfigParamsCloud *cloud = config ? config->CloudConfigParams : NULL;
    fprintf(stderr, "ixmeren: initialized app '%s' block-network %d capabilities '%s' firmware '%s' proxy '%s'\n",
            app_id, cloud && cloud->BlockAllNetworkAccess, text(cloud ? cloud->BaseUrlCapabilities : NULL),
            text(cloud ? cloud->BaseUrlFw : NULL), text(cloud ? cloud->Proxy : NULL));
    return true;
}

void Ixmeren_Uninitialize(void)
{
    drop_callbacks();
    initialized = false;
    scanned = false;
}

void Ixmeren_PrintSDKLog(const char *line)
{
    fprintf(stderr, "ixmeren log: %s\n", text(line));
}

void Ixmeren_RegisterBusylightEvent(BusylightFunc f) { on_busylight = f; }
void Ixmeren_RegisterPairingListCallback(PairingListFunc f) { on_pairing_list = f; }
void Ixmeren_RegisterLogProgressCallBack(LogProgressFunc f) { on_log = f; }
void Ixmeren_RegisterFirmwareProgressCallBack(FirmwareProgressFunc f) { on_firmware = f; }
void Ixmeren_RegisterRemoteMmiCallback(RemoteMmiFunc f) { on_remote_mmi = f; }
void Ixmeren_RegisterBatteryStatusUpdateCallback(BatteryStatusFunc f) { on_battery = f; }
void Ixmeren_RegisterFocusChangeCallback(FocusChangeFunc f) { on_focus = f; }
void Ixmeren_RegisterCameraReadyCallBack(CameraReadyFunc f) { on_camera_ready = f; }
void Ixmeren_RegisterCameraSmartTrackingOptCallBack(CameraSmartTrackingOptFunc f) { on_tracking = f; }

/* ---- Devices ---- */

void Ixmeren_GetAttachedIxmerenDevices(int *array_size, Ixmeren_DeviceInfo *out)
{
    int n = 0;
    for (; n < device_count && n < *array_size; n++)
        out[n] = device_info(&devices[n]);
    *array_size = n;
}

int Ixmeren_GetAttachedIxmerenDeviceNumber(void) { return device_count; }

void Ixmeren_FreeDeviceInfo(Ixmeren_DeviceInfo info)
{
    free(info.DeviceName); free(info.UsbDevicePath); free(info.ParentInstanceId);
    free(info.DongleName); free(info.VariantType); free(info.SerialNumber);
}

void Ixmeren_FreePairingList(IxmerenPairingList *list)
{
    for (int i = 0; i < list->PairedDeviceCount; i++) {
        free(list->PairedDeviceInfo[i].DeviceName);
        free(list->PairedDeviceInfo[i].DeviceBTAddr);
    }
    free(list->PairedDeviceInfo);
    free(list);
}

void Ixmeren_GetVersion(char *version, int size)
{
    snprintf(version, size, "ixmeren-stub 1.0.0");
}

void Ixmeren_SetStdHidEventsFromIxmerenDevices(bool on) { std_hid_events = on; }

bool Ixmeren_IsStdHidEventsFromIxmerenDevicesEnabled(void) { return std_hid_events; }

static void set_lamp(uint16_t id, int lamp, const char *lamp_name, bool on)
{
    StubDevice *d = find_device(id);
    if (!d || ((d->lamps & lamp) != 0) == on)
        return;
    d->lamps ^= lamp;
    printf("device %u %s %s\n", id, lamp_name, on ? "on" : "off");
    fflush(stdout);
}

void Ixmeren_SetMute(uint16_t id, bool on) { set_lamp(id, LAMP_MUTE, "mute", on); }
void Ixmeren_SetRing(uint16_t id, bool on) { set_lamp(id, LAMP_RING, "ring", on); }
void Ixmeren_SetHold(uint16_t id, bool on) { set_lamp(id, LAMP_HOLD, "hold", on); }
void Ixmeren_SetOffHook(uint16_t id, bool on) { set_lamp(id, LAMP_OFF_HOOK, "off-hook", on); }

/* ---- Ixmeren Connecter ---- */

bool Ixmeren_ConnectToIxmerenConnecter(const char *guid, const char *softphone_name)
{
    if (!*text(guid) || !*text(softphone_name) || linked)
        return false;
    linked = true;
    fprintf(stderr, "ixmeren: linked softphone '%s' (%s)\n", softphone_name, guid);
    return true;
}

void Ixmeren_DisconnectFromIxmerenConnecter(void) { linked = false; }

void Ixmeren_SetSoftphoneReady(bool ready)
{
    softphone_ready = ready;
    fprintf(stderr, "ixmeren: softphone ready %d\n", ready);
}

bool Ixmeren_IsSoftphoneInFocus(void) { return in_focus; }

/* ---- The devices' side ---- */

/* Gives a device's lamps as bits: 1 ring, 2 hold, 4 off-hook, 8 mute. */
int StubDevice_Lamps(int id)
{
    StubDevice *d = find_device(id);
    return d ? d->lamps : 0;
}

static void report_attached(const StubDevice *d)
{
    if (on_attached)
        on_attached(device_info(d));
}

static void pairing(int id, int status, const char *rest)
{
    IxmerenPairingList *list = calloc(1, sizeof *list);
    list->SearchStatus = status;
    list->PairedDeviceInfo = calloc(MAX_DEVICES, sizeof *list->PairedDeviceInfo);
    char name[64], address[32];
    int connected, used;
    while (list->PairedDeviceCount < MAX_DEVICES
           && sscanf(rest, "%63s %31s %d%n", name, address, &connected, &used) == 3) {
        IxmerenPairedDevice *p = &list->PairedDeviceInfo[list->PairedDeviceCount++];
        p->DeviceName = strdup(name);
        p->DeviceBTAddr = strdup(address);
        p->IsConnected = connected;
        rest += used;
    }
    on_pairing_list(id, list);
}

/* One line a device event; see the README for the lines. Returns false for an unknown line. */
bool StubDevice_Input(const char *line)
{
    char cmd[16];
    int a = 0, b = 0, c = 0, d = 0, n = 0;
    if (sscanf(line, "%15s%n", cmd, &n) != 1)
        return false;
    const char *args = line + n;
    int count = sscanf(args, "%d %d %d %d", &a, &b, &c, &d);

    if (!strcmp(cmd, "attach") && count >= 1) {
        if (find_device(a) || device_count == MAX_DEVICES)
            return false;
        StubDevice *dev = &devices[device_count++];
        memset(dev, 0, sizeof *dev);
        dev->id = a;
        sscanf(args, "%*d %63[^\n]", dev->name);
        if (scanned)
            report_attached(dev);
    } else if (!strcmp(cmd, "detach") && count >= 1) {
        StubDevice *dev = find_device(a);
        if (!dev)
            return false;
        *dev = devices[--device_count];
        if (scanned && on_removed)
            on_removed(a);
    } else if (!strcmp(cmd, "scan")) {
        if (!initialized || scanned)
            return true;
        scanned = true;
        for (int i = 0; i < device_count; i++)
            report_attached(&devices[i]);
        if (on_first_scan_done)
            on_first_scan_done();
    } else if (!strcmp(cmd, "press") && count == 3) {
        if (std_hid_events && on_translated)
            on_translated(a, b, c);
    } else if (!strcmp(cmd, "raw") && count == 4) {
        if (on_raw)
            on_raw(a, b, c, d);
    } else if (!strcmp(cmd, "busylight") && count == 2) {
        if (on_busylight)
            on_busylight(a, b);
    } else if (!strcmp(cmd, "pairing") && count >= 2) {
        if (on_pairing_list) {
            sscanf(args, "%*d %*d%n", &n);
            pairing(a, b, args + n);
        }
    } else if (!strcmp(cmd, "log") && count == 3) {
        if (on_log)
            on_log(a, b, c);
    } else if (!strcmp(cmd, "firmware") && count == 4) {
        if (on_firmware)
            on_firmware(a, b, c, d);
    } else if (!strcmp(cmd, "mmi") && count == 3) {
        if (on_remote_mmi)
            on_remote_mmi(a, b, c);
    } else if (!strcmp(cmd, "battery") && count == 4) {
        if (on_battery)
            on_battery(a, b, c, d);
    } else if (!strcmp(cmd, "focus") && count == 1) {
        in_focus = a;
        if (on_focus)
            on_focus(a);
    } else if (!strcmp(cmd, "camera") && count == 1) {
        if (on_camera_ready)
            on_camera_ready(a);
    } else if (!strcmp(cmd, "tracking") && count == 2) {
        if (on_tracking)
            on_tracking(a, b);
    } else {
        return false;
    }
    return true;
}
