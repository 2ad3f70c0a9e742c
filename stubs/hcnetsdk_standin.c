/*
 * Stand-in for the HCNetSDK native library and the video decoder (合码器) behind it.
 * This is not the vendor's library. It plays one decoder with 8 DVI display outputs so
 * that MergeDevSDK can run under Mono, where neither the library nor a decoder exists.
 * It records one line for each accepted action, saying what the decoder now shows or
 * holds, to $HCNETSDK_STANDIN_DIR/decoder.log, with each uploaded picture saved there as
 * pic<sequence>.jpg; with that variable unset the record goes to standard error.
 * Struct layouts follow HCNetSDK.h; a struct that ends in "..." is the header's struct
 * cut after the last field read or written here.
 */
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef unsigned char BYTE;
typedef unsigned short WORD;
typedef unsigned int DWORD;

enum { PASSWORD_ERROR = 1, CHANNEL_ERROR = 4, PARAMETER_ERROR = 17, NOSUPPORT = 23, MAX_NUM = 46, USERNOTEXIST = 47 };
enum { DISPLAYS = 8, DEC_CHANS = 16, START_CHAN = 9, MAX_USERS = 1024, MAX_UPLOADS = 4096 };
static const char *protocols[] = { "PRIVATE", "ONVIF", "RTSP" }; /* protocol type = index + 1 */

typedef struct { char sDeviceAddress[129]; BYTE byUseTransport; WORD wPort; char sUserName[64]; char sPassword[64]; } LOGIN_INFO; /* ... */
typedef struct { char sSerialNumber[48]; BYTE byAlarmInPortNum, byAlarmOutPortNum, byDiskNum, byDVRType, byChanNum, byStartChan; BYTE byRest[344 - 54]; } DEVICEINFO_V40;
typedef struct { BYTE byChanNums, byStartChan, byRes[2]; DWORD dwSupportResolution[32]; } DISPINFO;
typedef struct { DWORD dwSize; BYTE byDspNums, byDecChanNums, byStartChan, byRes1[5]; DISPINFO vga, bnc, hdmi, dvi; } MATRIX_ABILITY_V41; /* ... */
typedef struct { DWORD dwDisplayNo; BYTE byDispChanType, byRes[11]; } DISPLAYPARAM;
typedef struct { DWORD dwSize; DISPLAYPARAM struDisplayParam[512]; BYTE byRes[128]; } DISPLAYCFG;
typedef struct { DWORD dwType; char byDescribe[16]; } PROTO_TYPE;
typedef struct { DWORD dwSize, dwProtoNum; PROTO_TYPE struProto[50]; BYTE byRes[8]; } IPC_PROTO_LIST;
typedef struct { BYTE byValid, byRes1[3]; char byAddress[64]; WORD wDevPort; BYTE byTransmitType, byRes2[5]; } STREAM_MEDIA_SERVER_CFG;
typedef struct {
    BYTE byChanType; char byStreamId[32]; BYTE byRes1[3]; DWORD dwChannel; BYTE byRes2[24]; char byAddress[64]; WORD wDVRPort;
    BYTE byChannel, byTransProtocol, byTransMode, byFactoryType, byDeviceType, byDispChan, bySubDispChan, byResolution, byRes[2];
    char sUserName[32]; char sPassword[16];
} DEV_CHAN_INFO_EX;
typedef struct { DWORD dwSize; BYTE byStreamMode, byRes1[3]; union { struct { STREAM_MEDIA_SERVER_CFG server; DEV_CHAN_INFO_EX dev; } dev; BYTE byRes[300]; } u; BYTE byRes2[64]; } PU_STREAM_CFG_V41;
typedef struct { DWORD dwSize; BYTE byUseType, bySequence, byOverlayEnabled, byRes; BYTE struBasemapCfg[8]; char sPicName[32]; } PICTURECFG; /* ... */
typedef struct { BYTE *pSendData; DWORD dwSendDataLen; WORD struTime[6]; BYTE byPicType, byPicURL, byUploadModeling, byRes1; DWORD dwPicMangeNo; char sPicName[32]; DWORD dwPicDisplayTime; BYTE *pSendAppendData; DWORD dwSendAppendDataLen; } SEND_PARAM_IN; /* ... */
typedef struct { DWORD dwSize, dwOutputPicNo; BYTE byEnable, byRes1[3]; DWORD dwXCoordinate, dwYCoordinate, dwWidth, dwHeight; } OUTPUT_PIC_CFG; /* ... */

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static __thread DWORD last_error;
static int next_user, logged_in[MAX_USERS], next_upload, upload_open[MAX_UPLOADS];
static DWORD held[256]; /* bytes of the picture held under each sequence number */

static void unlock(int *unused) { (void)unused; pthread_mutex_unlock(&mu); }
/* Every call runs alone and starts with no error; the lock is let go when it returns. */
#define LOCK pthread_mutex_lock(&mu); int locked __attribute__((cleanup(unlock))) = 0; (void)locked; last_error = 0

static int fail(DWORD code, int result) { last_error = code; return result; }
static int bad_user(int user) { return user < 0 || user >= next_user || !logged_in[user]; }
static int bad_upload(int handle) { return handle < 0 || handle >= next_upload || !upload_open[handle]; }

static FILE *open_out(const char *name, const char *mode)
{
    const char *dir = getenv("HCNETSDK_STANDIN_DIR");
    char path[4096];
    if (!dir) return NULL;
    snprintf(path, sizeof path, "%s/%s", dir, name);
    return fopen(path, mode);
}

static void record(const char *format, ...)
{
    FILE *f = getenv("HCNETSDK_STANDIN_DIR") ? open_out("decoder.log", "a") : stderr;
    va_list args;
    if (!f) return;
    va_start(args, format);
    vfprintf(f, format, args);
    va_end(args);
    fputc('\n', f);
    if (f != stderr) fclose(f);
}

int NET_DVR_Init(void) { return 1; }

DWORD NET_DVR_GetLastError(void) { return last_error; }

int NET_DVR_Login_V40(LOGIN_INFO *info, DEVICEINFO_V40 *device)
{
    LOCK;
    if (!info->sUserName[0] || !info->sPassword[0]) return fail(PASSWORD_ERROR, -1);
    if (next_user == MAX_USERS) return fail(MAX_NUM, -1);
    memset(device, 0, sizeof *device);
    snprintf(device->sSerialNumber, sizeof device->sSerialNumber, "STANDIN%d", next_user);
    device->byChanNum = DEC_CHANS;
    device->byStartChan = START_CHAN;
    logged_in[next_user] = 1;
    record("login user=%d address=%.129s port=%u name=%.64s", next_user, info->sDeviceAddress, info->wPort, info->sUserName);
    return next_user++;
}

int NET_DVR_Logout(int user)
{
    LOCK;
    if (bad_user(user)) return fail(USERNOTEXIST, 0);
    logged_in[user] = 0;
    record("logout user=%d", user);
    return 1;
}

int NET_DVR_GetDeviceAbility(int user, DWORD type, void *in, DWORD inLength, void *out, DWORD outLength)
{
    MATRIX_ABILITY_V41 *ability = out;
    LOCK;
    if (bad_user(user)) return fail(USERNOTEXIST, 0);
    if (type != 608) return fail(NOSUPPORT, 0);
    memset(out, 0, outLength);
    ability->dwSize = outLength;
    ability->byDecChanNums = DEC_CHANS;
    ability->byStartChan = START_CHAN;
    ability->dvi.byChanNums = DISPLAYS;
    ability->dvi.byStartChan = 1;
    return 1;
}

int NET_DVR_GetDVRConfig(int user, DWORD command, int channel, void *out, DWORD outSize, DWORD *returned)
{
    DISPLAYCFG *config = out;
    LOCK;
    if (bad_user(user)) return fail(USERNOTEXIST, 0);
    if (command != 1732) return fail(NOSUPPORT, 0);
    memset(config, 0, sizeof *config);
    config->dwSize = sizeof *config;
    for (int i = 0; i < DISPLAYS; i++)
    {
        config->struDisplayParam[i].dwDisplayNo = i + 1;
        config->struDisplayParam[i].byDispChanType = 4; /* DVI */
    }
    *returned = sizeof *config;
    return 1;
}

int NET_DVR_GetIPCProtoList(int user, IPC_PROTO_LIST *list)
{
    LOCK;
    if (bad_user(user)) return fail(USERNOTEXIST, 0);
    memset(list, 0, sizeof *list);
    list->dwSize = sizeof *list;
    list->dwProtoNum = sizeof protocols / sizeof *protocols;
    for (DWORD i = 0; i < list->dwProtoNum; i++)
    {
        list->struProto[i].dwType = i + 1;
        strcpy(list->struProto[i].byDescribe, protocols[i]);
    }
    return 1;
}

int NET_DVR_MatrixStartDynamic_V41(int user, DWORD decChan, PU_STREAM_CFG_V41 *play)
{
    STREAM_MEDIA_SERVER_CFG *server = &play->u.dev.server;
    DEV_CHAN_INFO_EX *dev = &play->u.dev.dev;
    char source[48], media[96] = "direct";
    LOCK;
    if (bad_user(user)) return fail(USERNOTEXIST, 0);
    if (decChan < START_CHAN || decChan >= START_CHAN + DEC_CHANS) return fail(CHANNEL_ERROR, 0);
    if (play->byStreamMode != 1) return fail(NOSUPPORT, 0);
    if (dev->byFactoryType < 1 || dev->byFactoryType > sizeof protocols / sizeof *protocols) return fail(PARAMETER_ERROR, 0);
    if (dev->byChanType == 2) snprintf(source, sizeof source, "stream=%.32s", dev->byStreamId);
    else snprintf(source, sizeof source, "channel=%u", dev->dwChannel);
    if (server->byValid) snprintf(media, sizeof media, "via=%.64s:%u/%u", server->byAddress, server->wDevPort, server->byTransmitType);
    record("decode user=%d chan=%u from=%.64s:%u %s protocol=%s transport=%u mode=%u name=%.32s %s", user, decChan, dev->byAddress,
           dev->wDVRPort, source, protocols[dev->byFactoryType - 1], dev->byTransProtocol, dev->byTransMode, dev->sUserName, media);
    return 1;
}

int NET_DVR_UploadFile_V40(int user, DWORD type, void *in, DWORD inSize, const char *fileName, void *out, DWORD outSize)
{
    LOCK;
    if (bad_user(user)) return fail(USERNOTEXIST, -1);
    if (next_upload == MAX_UPLOADS) return fail(MAX_NUM, -1);
    upload_open[next_upload] = 1;
    return next_upload++;
}

int NET_DVR_UploadSend(int handle, SEND_PARAM_IN *send, void *out)
{
    PICTURECFG *picture = (PICTURECFG *)send->pSendAppendData;
    char name[16];
    FILE *f;
    LOCK;
    if (bad_upload(handle) || send->dwSendAppendDataLen < sizeof *picture) return fail(PARAMETER_ERROR, -1);
    held[picture->bySequence] = send->dwSendDataLen;
    snprintf(name, sizeof name, "pic%u.jpg", picture->bySequence);
    if ((f = open_out(name, "wb")))
    {
        fwrite(send->pSendData, 1, send->dwSendDataLen, f);
        fclose(f);
    }
    record("upload seq=%u bytes=%u name=%.32s", picture->bySequence, send->dwSendDataLen, picture->sPicName);
    return 0;
}

int NET_DVR_GetUploadState(int handle, DWORD *progress)
{
    LOCK;
    if (bad_upload(handle)) return fail(PARAMETER_ERROR, -1);
    *progress = 100;
    return 1; /* finished */
}

int NET_DVR_UploadClose(int handle)
{
    LOCK;
    if (bad_upload(handle)) return fail(PARAMETER_ERROR, 0);
    upload_open[handle] = 0;
    return 1;
}

int NET_DVR_SetDVRConfig(int user, DWORD command, int channel, OUTPUT_PIC_CFG *picture, DWORD inSize)
{
    DWORD word = (DWORD)channel, display = (word >> 16) & 0xff, window = word & 0xffff;
    LOCK;
    if (bad_user(user)) return fail(USERNOTEXIST, 0);
    if (command != 9203) return fail(NOSUPPORT, 0);
    if ((word >> 24) != 0x01 || display < 1 || display > DISPLAYS) return fail(CHANNEL_ERROR, 0);
    if (picture->dwOutputPicNo > 255 || !held[picture->dwOutputPicNo]) return fail(PARAMETER_ERROR, 0);
    record("show display=%u window=%u pic=%u x=%u y=%u w=%u h=%u enable=%u", display, window, picture->dwOutputPicNo,
           picture->dwXCoordinate, picture->dwYCoordinate, picture->dwWidth, picture->dwHeight, picture->byEnable);
    return 1;
}
