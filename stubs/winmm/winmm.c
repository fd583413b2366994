/* Stand-in for Windows' winmm.dll: the two wave-in calls that SpeechNetHost.cs imports. It reports
   one capture device, the stand-in microphone, which is standard input carrying raw 16 kHz 16-bit
   mono PCM (read by the System.Speech stand-in). */
#include <stdint.h>
#include <string.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_BADDEVICEID 2

typedef struct {
    int16_t wMid;
    int16_t wPid;
    int32_t vDriverVersion;
    uint16_t szPname[32]; /* UTF-16, as WaveInCaps is laid out with CharSet.Unicode */
    int32_t dwFormats;
    int16_t wChannels;
    int16_t wReserved1;
} WAVEINCAPSW;

int32_t waveInGetNumDevs(void) {
    return 1;
}

int32_t waveInGetDevCaps(int32_t uDeviceID, WAVEINCAPSW *wic, int32_t cbwic) {
    static const char name[] = "Stand-in microphone (stdin)";
    if (uDeviceID != 0 || cbwic < (int32_t)sizeof *wic) {
        return MMSYSERR_BADDEVICEID;
    }
    memset(wic, 0, sizeof *wic);
    for (size_t i = 0; i < sizeof name; i++) {
        wic->szPname[i] = (uint16_t)name[i];
    }
    wic->wChannels = 1;
    return MMSYSERR_NOERROR;
}
