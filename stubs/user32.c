/* Stand-in for Windows' display API (user32.dll) on a machine without it: two displays of
   its own, a monitor and a TV, with the calls that DevicesManager makes. Mono loads it as
   libuser32.so for DllImport("user32.dll"). SetDisplayConfig makes the supplied mode the
   display's current one and prints one line to stderr. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

typedef struct { uint32_t LowPart; int32_t HighPart; } LUID;
typedef struct { uint32_t Numerator, Denominator; } RATIONAL;
typedef struct { LUID adapterId; uint32_t id, modeInfoIdx, statusFlags; } PATH_SOURCE_INFO;
typedef struct
{
    LUID adapterId;
    uint32_t id, modeInfoIdx, outputTechnology, rotation, scaling;
    RATIONAL refreshRate;
    uint32_t scanLineOrdering;
    int32_t targetAvailable;
    uint32_t statusFlags;
} PATH_TARGET_INFO;
typedef struct { PATH_SOURCE_INFO sourceInfo; PATH_TARGET_INFO targetInfo; uint32_t flags; } PATH_INFO;
typedef struct
{
    uint64_t pixelRate;
    RATIONAL hSyncFreq, vSyncFreq;
    uint32_t activeCx, activeCy, totalCx, totalCy, videoStandard, scanLineOrdering;
} VIDEO_SIGNAL_INFO;
typedef struct { uint32_t width, height, pixelFormat; int32_t x, y; } SOURCE_MODE;
typedef struct
{
    uint32_t infoType, id;
    LUID adapterId;
    union { VIDEO_SIGNAL_INFO targetMode; SOURCE_MODE sourceMode; } mode;
} MODE_INFO;
typedef struct { uint32_t type, size; LUID adapterId; uint32_t id; } INFO_HEADER;
typedef struct
{
    uint16_t dmDeviceName[32];
    uint16_t dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
    uint32_t dmFields;
    int32_t x, y;
    uint32_t dmDisplayOrientation, dmDisplayFixedOutput;
    int16_t dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
    uint16_t dmFormName[32];
    uint16_t dmLogPixels;
    uint32_t dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
    uint32_t dmRest[8];
} DEVMODEW;

typedef struct { uint32_t bits, width, height, frequency, fixedOutput; } MODE;
typedef struct
{
    const char *gdiName, *friendlyName;
    uint32_t targetId, sourceId;
    int32_t x;
    MODE modes[8];
    int modeCount, preferred, current;
} DISPLAY;

/* as the driver lists them: by depth, then size, then frequency; a fixed-output variant beside its mode */
static DISPLAY displays[2] =
{
    { "\\\\.\\DISPLAY1", "Monitor", 0x1100, 0, 0,
      { { 16, 2560, 1440, 60, 0 }, { 32, 1920, 1080, 60, 0 }, { 32, 2560, 1440, 24, 0 },
        { 32, 2560, 1440, 50, 0 }, { 32, 2560, 1440, 60, 0 }, { 32, 2560, 1440, 60, 1 } }, 6, 4, 4 },
    { "\\\\.\\DISPLAY2", "TV", 0x1200, 1, 2560,
      { { 16, 1920, 1080, 60, 0 }, { 32, 1280, 720, 60, 0 }, { 32, 1920, 1080, 24, 0 },
        { 32, 1920, 1080, 50, 0 }, { 32, 1920, 1080, 60, 0 }, { 32, 1920, 1080, 60, 2 } }, 6, 4, 4 }
};
static const LUID adapter = { 0x4242, 0 };

static void copyName(uint16_t *target, const char *name, int size)
{
    memset(target, 0, size * sizeof(uint16_t));
    for (int i = 0; name[i] && i < size - 1; i++)
        target[i] = (unsigned char)name[i];
}

static DISPLAY *findByName(const uint16_t *name)
{
    for (int d = 0; d < 2; d++)
    {
        uint16_t gdiName[32];
        copyName(gdiName, displays[d].gdiName, 32);
        int i = 0;
        while (name[i] && name[i] == gdiName[i])
            i++;
        if (name[i] == gdiName[i])
            return &displays[d];
    }
    return NULL;
}

int GetDisplayConfigBufferSizes(uint32_t flags, uint32_t *numPaths, uint32_t *numModes)
{
    *numPaths = 2;
    *numModes = 4;
    return 0;
}

int QueryDisplayConfig(uint32_t flags, uint32_t *numPaths, PATH_INFO *paths, uint32_t *numModes, MODE_INFO *modes, void *topology)
{
    if (*numPaths < 2 || *numModes < 4)
        return 122; /* ERROR_INSUFFICIENT_BUFFER */
    memset(paths, 0, 2 * sizeof(PATH_INFO));
    memset(modes, 0, 4 * sizeof(MODE_INFO));
    for (int d = 0; d < 2; d++)
    {
        MODE *mode = &displays[d].modes[displays[d].current];
        PATH_INFO *path = &paths[d];
        path->sourceInfo.adapterId = path->targetInfo.adapterId = adapter;
        path->sourceInfo.id = displays[d].sourceId;
        path->sourceInfo.modeInfoIdx = 2 * d + 1;
        path->targetInfo.id = displays[d].targetId;
        path->targetInfo.modeInfoIdx = 2 * d;
        path->targetInfo.refreshRate = (RATIONAL) { mode->frequency, 1 };
        path->targetInfo.scanLineOrdering = 1;
        path->targetInfo.targetAvailable = 1;
        path->flags = 1;
        modes[2 * d] = (MODE_INFO) { 2, displays[d].targetId, adapter };
        modes[2 * d].mode.targetMode.vSyncFreq = (RATIONAL) { mode->frequency, 1 };
        modes[2 * d].mode.targetMode.activeCx = mode->width;
        modes[2 * d].mode.targetMode.activeCy = mode->height;
        modes[2 * d + 1] = (MODE_INFO) { 1, displays[d].sourceId, adapter };
        modes[2 * d + 1].mode.sourceMode = (SOURCE_MODE) { mode->width, mode->height, 4, displays[d].x, 0 };
    }
    *numPaths = 2;
    *numModes = 4;
    return 0;
}

/* source name, target name or preferred mode, after the header's type */
int DisplayConfigGetDeviceInfo(INFO_HEADER *header)
{
    for (int d = 0; d < 2; d++)
    {
        DISPLAY *display = &displays[d];
        if (header->type == 1 && header->id == display->sourceId)
        {
            copyName((uint16_t *)(header + 1), display->gdiName, 32);
            return 0;
        }
        if (header->type == 2 && header->id == display->targetId)
        {
            uint8_t *names = (uint8_t *)(header + 1) + 16;
            copyName((uint16_t *)names, display->friendlyName, 64);
            copyName((uint16_t *)(names + 128), display->gdiName, 128);
            return 0;
        }
        if (header->type == 3 && header->id == display->targetId)
        {
            MODE *preferred = &display->modes[display->preferred];
            uint32_t *size = (uint32_t *)(header + 1);
            VIDEO_SIGNAL_INFO *signal = (VIDEO_SIGNAL_INFO *)((uint8_t *)header + 32);
            size[0] = preferred->width;
            size[1] = preferred->height;
            memset(signal, 0, sizeof(VIDEO_SIGNAL_INFO));
            signal->vSyncFreq = (RATIONAL) { preferred->frequency, 1 };
            signal->activeCx = preferred->width;
            signal->activeCy = preferred->height;
            signal->scanLineOrdering = 1;
            return 0;
        }
    }
    return 87; /* ERROR_INVALID_PARAMETER */
}

int EnumDisplaySettingsW(const uint16_t *deviceName, uint32_t modeNum, DEVMODEW *devMode)
{
    DISPLAY *display = findByName(deviceName);
    if (display == NULL || (modeNum != 0xFFFFFFFF && modeNum >= (uint32_t)display->modeCount))
        return 0;
    MODE *mode = &display->modes[modeNum == 0xFFFFFFFF ? display->current : (int)modeNum];
    memset(devMode, 0, sizeof(DEVMODEW));
    copyName(devMode->dmDeviceName, display->gdiName, 32);
    devMode->dmSize = sizeof(DEVMODEW);
    devMode->dmFields = 0x5C00A0; /* position, fixed output, depth, size, frequency */
    devMode->x = display->x;
    devMode->dmDisplayFixedOutput = mode->fixedOutput;
    devMode->dmBitsPerPel = mode->bits;
    devMode->dmPelsWidth = mode->width;
    devMode->dmPelsHeight = mode->height;
    devMode->dmDisplayFrequency = mode->frequency;
    return 1;
}

/* each path's display takes the 32-bit mode of its source size and target frequency */
int SetDisplayConfig(uint32_t numPaths, PATH_INFO *paths, uint32_t numModes, MODE_INFO *modes, uint32_t flags)
{
    for (uint32_t p = 0; p < numPaths; p++)
    {
        DISPLAY *display = NULL;
        for (int d = 0; d < 2; d++)
            if (displays[d].targetId == paths[p].targetInfo.id)
                display = &displays[d];
        if (display == NULL || paths[p].sourceInfo.modeInfoIdx >= numModes || paths[p].targetInfo.modeInfoIdx >= numModes)
            return 87;
        SOURCE_MODE *source = &modes[paths[p].sourceInfo.modeInfoIdx].mode.sourceMode;
        RATIONAL freq = modes[paths[p].targetInfo.modeInfoIdx].mode.targetMode.vSyncFreq;
        int found = -1;
        for (int m = 0; m < display->modeCount; m++)
        {
            MODE *mode = &display->modes[m];
            if (mode->bits == 32 && !mode->fixedOutput && mode->width == source->width && mode->height == source->height
                && freq.Denominator && mode->frequency == freq.Numerator / freq.Denominator)
                found = m;
        }
        if (found < 0)
            return 87;
        display->current = found;
        fprintf(stderr, "user32 stand-in: %s (%s) set to %ux%u@%uhz\n", display->gdiName, display->friendlyName,
                source->width, source->height, display->modes[found].frequency);
    }
    return 0;
}
