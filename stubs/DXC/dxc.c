/*
 * Stand-in for the native DXC library (DirectX renderer, sound device and input device) that
 * the game calls through the DllImports in src/ClientGUI1.cs. It renders and plays nothing:
 * - tiles: ClearTiles, AddTile and FlushTiles keep the frame; where the environment variable
 *   DXC_FRAMES names a file, each flushed frame is written there: a line "back r g b", then one
 *   line "tile x y" a tile;
 * - sound: each Play call appends to a list and returns its index, StopSound marks an entry;
 *   every call is one line on stderr;
 * - input: CheckKey reads the X display's keyboard (XQueryKeymap), plus the keys that a test
 *   holds down through PressKey; there is no joystick.
 * Build: gcc -shared -fPIC -o libDXC.so dxc.c -lX11 -lpthread
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>

typedef struct { int x, y, z, t; } Tile;
typedef struct { int nr, stopped; } Sound;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int ready, videoWidth, videoHeight, backR, backG, backB, testLevel, tilesEnabled = 1;
static Tile *tiles;
static int tileCount, tileCapacity;
static Sound *sounds;
static int soundCount, soundCapacity;
static char report[1024];
static int reportLength;
static Display *display;
static unsigned char testKeys[256];

/* DirectInput scan codes that the game reads, with the X key that each one stands for. */
static const struct { int scan; KeySym sym; } keyNames[] = {
    {0x01, XK_Escape}, {0x1D, XK_Control_L}, {0x39, XK_space}, {0x11, XK_w}, {0x1E, XK_a},
    {0x1F, XK_s}, {0x20, XK_d}, {0x17, XK_i}, {0x24, XK_j}, {0x25, XK_k}, {0x26, XK_l},
    {0x48, XK_KP_8}, {0x4B, XK_KP_4}, {0x4D, XK_KP_6}, {0x50, XK_KP_2}, {0x9C, XK_KP_Enter},
    {0x9D, XK_Control_R}, {0xC8, XK_Up}, {0xCB, XK_Left}, {0xCD, XK_Right}, {0xD0, XK_Down},
};

void InitDX(int hWnd, int hWnd2, int w, int h, int bFull)
{
    videoWidth = w;
    videoHeight = h;
    ready = 1;
    fprintf(stderr, "DXC InitDX %dx%d full=%d\n", w, h, bFull);
}

void CloseDX(void) { ready = 0; }
int GetReady(void) { return ready; }
void SetTest(int t) { testLevel = t; }
int GetVideoWidth(void) { return videoWidth; }
int GetVideoHeight(void) { return videoHeight; }
void SetVideoBackColor(int r, int g, int b) { backR = r; backG = g; backB = b; }
void SettilesEnabled(int b) { tilesEnabled = b; }

void ClearReport(void) { reportLength = 0; }

void AddReport(char c)
{
    if (reportLength < (int)sizeof report - 1)
        report[reportLength++] = c;
}

void FlushReport(int l)
{
    fprintf(stderr, "DXC report %d: %.*s\n", l, reportLength, report);
    reportLength = 0;
}

void ClearTiles(void) { tileCount = 0; }

void AddTile(int x, int y, int z, int t)
{
    if (tileCount == tileCapacity)
    {
        tileCapacity = tileCapacity ? tileCapacity * 2 : 512;
        tiles = realloc(tiles, tileCapacity * sizeof *tiles);
    }
    tiles[tileCount++] = (Tile){x, y, z, t};
}

int FlushTiles(void)
{
    const char *path = getenv("DXC_FRAMES");
    if (path && *path && tilesEnabled)
    {
        char tmp[4096];
        snprintf(tmp, sizeof tmp, "%s.tmp", path);
        FILE *f = fopen(tmp, "w");
        if (f)
        {
            fprintf(f, "back %d %d %d\n", backR, backG, backB);
            for (int i = 0; i < tileCount; i++)
                fprintf(f, "%d %d %d\n", tiles[i].t, tiles[i].x, tiles[i].y);
            fclose(f);
            rename(tmp, path);
        }
    }
    return tileCount;
}

static int AddSound(const char *call, int x, int y, int nr, int f)
{
    pthread_mutex_lock(&lock);
    if (soundCount == soundCapacity)
    {
        soundCapacity = soundCapacity ? soundCapacity * 2 : 64;
        sounds = realloc(sounds, soundCapacity * sizeof *sounds);
    }
    sounds[soundCount] = (Sound){nr, 0};
    int index = soundCount++;
    pthread_mutex_unlock(&lock);
    fprintf(stderr, "DXC %s x=%d y=%d nr=%d f=%d -> %d\n", call, x, y, nr, f, index);
    return index;
}

int InitDirectSound(void) { return 1; }
void PlayLobbySound(int nr) { AddSound("PlayLobbySound", 0, 0, nr, 0); }
int PlayFightSound2(int x, int y, int nr) { return AddSound("PlayFightSound2", x, y, nr, 0); }
int PlayFrequencySound(int x, int y, int nr, int f) { return AddSound("PlayFrequencySound", x, y, nr, f); }
int PlayLoopSound(int x, int y, int nr) { return AddSound("PlayLoopSound", x, y, nr, 0); }

void StopSound(int nr)
{
    pthread_mutex_lock(&lock);
    if (nr >= 0 && nr < soundCount)
        sounds[nr].stopped = 1;
    pthread_mutex_unlock(&lock);
    fprintf(stderr, "DXC StopSound %d\n", nr);
}

void ControlSound(int x, int y, int nr, int f)
{
    fprintf(stderr, "DXC ControlSound x=%d y=%d nr=%d f=%d\n", x, y, nr, f);
}

void SoundAffairs(void) {}

int GetSoundlistCount(void)
{
    pthread_mutex_lock(&lock);
    int count = soundCount;
    pthread_mutex_unlock(&lock);
    return count;
}

void FreeDirectSound(void)
{
    pthread_mutex_lock(&lock);
    soundCount = 0;
    pthread_mutex_unlock(&lock);
}

int InitializeInputDevices(void)
{
    pthread_mutex_lock(&lock);
    if (!display)
        display = XOpenDisplay(NULL);
    pthread_mutex_unlock(&lock);
    return 0;
}

int ReadImmediateData(void) { return 1; }

/* Holds a key down (down != 0) or lets it go, for tests. */
void PressKey(int k, int down)
{
    if (k >= 0 && k < 256)
        testKeys[k] = down != 0;
}

int CheckKey(int k)
{
    if (k < 0 || k > 255)
        return 0;
    if (testKeys[k])
        return 1;
    int pressed = 0;
    pthread_mutex_lock(&lock);
    if (display)
    {
        int keycode = k < 0x80 ? k + 8 : 0;
        for (size_t i = 0; i < sizeof keyNames / sizeof keyNames[0]; i++)
            if (keyNames[i].scan == k)
                keycode = XKeysymToKeycode(display, keyNames[i].sym);
        char keys[32];
        XQueryKeymap(display, keys);
        pressed = keycode > 0 && (keys[keycode / 8] >> (keycode % 8)) & 1;
    }
    pthread_mutex_unlock(&lock);
    return pressed;
}

void FreeDirectInput(void)
{
    pthread_mutex_lock(&lock);
    if (display)
        XCloseDisplay(display);
    display = NULL;
    pthread_mutex_unlock(&lock);
}

int ReadJoyStick(int nr) { return 0; }
int GetJoyX(int nr) { return 0; }
int GetJoyY(int nr) { return 0; }
int GetJoyFire1(int nr) { return 0; }
int GetJoyFire2(int nr) { return 0; }
