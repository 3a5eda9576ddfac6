/*
 * Stand-in for the Windows DLL user32.dll on machines without Windows: Mono loads this
 * libuser32.so for [DllImport("user32")]. It holds only the entry points the client calls and
 * answers them from this machine and its X display:
 * - SystemParametersInfoW:
 *   SPI_GETSCREENREADER is on while a screen reader runs (a process named "orca", found in /proc);
 *   SPI_GETMESSAGEDURATION is the value of the environment variable MESSAGE_DURATION in seconds
 *   (the session's own setting for how long notifications stay), 5 when unset, as on Windows;
 *   SPI_GETHIGHCONTRAST has HCF_HIGHCONTRASTON while GTK_THEME names one of GTK's high-contrast
 *   themes (HighContrast, HighContrastInverse), the switch GTK programs follow here.
 * - SetWindowsHookExW(WH_KEYBOARD_LL) starts a thread that listens to every key of the X display
 *   with the RECORD extension and calls the hook procedure with WM_KEYDOWN/WM_KEYUP (WM_SYSKEY...
 *   while Alt is held) and a KBDLLHOOKSTRUCT (virtual-key code from the key's symbol, scan code,
 *   LLKHF_UP, time). Unlike Windows the procedure is not called on the thread that installed the
 *   hook but on a short thread of its own for each key, and its answer cannot swallow the key.
 *   Each hook has its own listener, so CallNextHookEx has no further hook to call and returns 0.
 *   UnhookWindowsHookEx stops the listener. Without a display (or RECORD) the hook is kept but
 *   sees no keys.
 * - SetCursorPos moves the X pointer (XWarpPointer).
 * libX11 and libXtst are loaded when first needed, so the library links without them.
 */
#define _GNU_SOURCE
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <X11/extensions/record.h>
#include <dirent.h>
#include <dlfcn.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SPI_GETHIGHCONTRAST 0x0042
#define SPI_GETSCREENREADER 0x0046
#define SPI_GETMESSAGEDURATION 0x2016
#define HCF_HIGHCONTRASTON 0x00000001
#define WH_KEYBOARD_LL 13
#define HC_ACTION 0
#define WM_KEYDOWN 0x0100
#define WM_KEYUP 0x0101
#define WM_SYSKEYDOWN 0x0104
#define WM_SYSKEYUP 0x0105
#define LLKHF_UP 0x80

typedef struct
{
    uint32_t cbSize;
    uint32_t dwFlags;
    uint16_t *lpszDefaultScheme;
} HIGHCONTRASTW;

typedef struct
{
    uint32_t vkCode;
    uint32_t scanCode;
    uint32_t flags;
    uint32_t time;
    uintptr_t dwExtraInfo;
} KBDLLHOOKSTRUCT;

typedef intptr_t (*HOOKPROC)(int nCode, uintptr_t wParam, intptr_t lParam);

/* ---- SystemParametersInfoW ---- */

static int screen_reader_running(void)
{
    DIR *proc = opendir("/proc");
    struct dirent *e;
    int found = 0;
    while (!found && proc && (e = readdir(proc))) {
        char path[300], comm[64] = "";
        if (e->d_name[0] < '0' || e->d_name[0] > '9')
            continue;
        snprintf(path, sizeof path, "/proc/%s/comm", e->d_name);
        FILE *f = fopen(path, "r");
        if (f == NULL)
            continue;
        if (fgets(comm, sizeof comm, f))
            found = strcmp(comm, "orca\n") == 0;
        fclose(f);
    }
    if (proc)
        closedir(proc);
    return found;
}

int SystemParametersInfoW(uint32_t uiAction, uint32_t uiParam, void *pvParam, uint32_t fWinIni)
{
    const char *v;
    switch (uiAction) {
    case SPI_GETSCREENREADER:
        *(int32_t *)pvParam = screen_reader_running();
        return 1;
    case SPI_GETMESSAGEDURATION:
        v = getenv("MESSAGE_DURATION");
        *(uint32_t *)pvParam = v && atoi(v) > 0 ? atoi(v) : 5;
        return 1;
    case SPI_GETHIGHCONTRAST:
        v = getenv("GTK_THEME");
        ((HIGHCONTRASTW *)pvParam)->dwFlags = v && strncmp(v, "HighContrast", 12) == 0 ? HCF_HIGHCONTRASTON : 0;
        ((HIGHCONTRASTW *)pvParam)->lpszDefaultScheme = NULL;
        return 1;
    }
    return 0;
}

/* ---- X, loaded on first use ---- */

static struct
{
    Display *(*OpenDisplay)(const char *);
    int (*CloseDisplay)(Display *);
    int (*Sync)(Display *, Bool);
    int (*DisplayKeycodes)(Display *, int *, int *);
    KeySym *(*GetKeyboardMapping)(Display *, KeyCode, int, int *);
    int (*Free)(void *);
    int (*WarpPointer)(Display *, Window, Window, int, int, unsigned, unsigned, int, int);
    XRecordRange *(*RecordAllocRange)(void);
    XRecordContext (*RecordCreateContext)(Display *, int, XRecordClientSpec *, int, XRecordRange **, int);
    Status (*RecordEnableContextAsync)(Display *, XRecordContext, XRecordInterceptProc, XPointer);
    void (*RecordProcessReplies)(Display *);
    Status (*RecordDisableContext)(Display *, XRecordContext);
    Status (*RecordFreeContext)(Display *, XRecordContext);
    void (*RecordFreeData)(XRecordInterceptData *);
    int loaded;
} x;

static pthread_once_t x_once = PTHREAD_ONCE_INIT;

static void load_x(void)
{
    void *x11 = dlopen("libX11.so.6", RTLD_NOW), *xtst = dlopen("libXtst.so.6", RTLD_NOW);
    if (x11 == NULL || xtst == NULL)
        return;
#define SYM(lib, name) (x.name = dlsym(lib, "X" #name))
    x.loaded = SYM(x11, OpenDisplay) && SYM(x11, CloseDisplay) && SYM(x11, Sync) && SYM(x11, DisplayKeycodes)
        && SYM(x11, GetKeyboardMapping) && SYM(x11, Free) && SYM(x11, WarpPointer)
        && SYM(xtst, RecordAllocRange) && SYM(xtst, RecordCreateContext) && SYM(xtst, RecordEnableContextAsync)
        && SYM(xtst, RecordProcessReplies) && SYM(xtst, RecordDisableContext) && SYM(xtst, RecordFreeContext)
        && SYM(xtst, RecordFreeData);
#undef SYM
}

static Display *open_display(void)
{
    pthread_once(&x_once, load_x);
    return x.loaded ? x.OpenDisplay(NULL) : NULL;
}

/* ---- low-level keyboard hook ---- */

typedef struct
{
    HOOKPROC proc;
    Display *ctrl, *data;
    XRecordContext ctx;
    pthread_t thread;
    volatile int stop;
    int alt;
    uint8_t vk[256];
} HOOK;

/* The Windows virtual-key code of a key symbol; 0xFF (no code) for keys left out here. */
static uint8_t virtual_key(KeySym s)
{
    static const struct { KeySym sym; uint8_t vk; } keys[] = {
        { XK_BackSpace, 0x08 }, { XK_Tab, 0x09 }, { XK_Return, 0x0D }, { XK_Pause, 0x13 }, { XK_Caps_Lock, 0x14 },
        { XK_Escape, 0x1B }, { XK_space, 0x20 }, { XK_Prior, 0x21 }, { XK_Next, 0x22 }, { XK_End, 0x23 },
        { XK_Home, 0x24 }, { XK_Left, 0x25 }, { XK_Up, 0x26 }, { XK_Right, 0x27 }, { XK_Down, 0x28 },
        { XK_Print, 0x2C }, { XK_Insert, 0x2D }, { XK_Delete, 0x2E }, { XK_Super_L, 0x5B }, { XK_Super_R, 0x5C },
        { XK_Menu, 0x5D }, { XK_Num_Lock, 0x90 }, { XK_Scroll_Lock, 0x91 }, { XK_Shift_L, 0xA0 },
        { XK_Shift_R, 0xA1 }, { XK_Control_L, 0xA2 }, { XK_Control_R, 0xA3 }, { XK_Alt_L, 0xA4 },
        { XK_Alt_R, 0xA5 }, { XK_ISO_Level3_Shift, 0xA5 },
    };
    if (s >= XK_a && s <= XK_z)
        return 'A' + (s - XK_a);
    if (s >= XK_A && s <= XK_Z)
        return 'A' + (s - XK_A);
    if (s >= XK_0 && s <= XK_9)
        return '0' + (s - XK_0);
    if (s >= XK_KP_0 && s <= XK_KP_9)
        return 0x60 + (s - XK_KP_0);
    if (s >= XK_F1 && s <= XK_F24)
        return 0x70 + (s - XK_F1);
    for (size_t i = 0; i < sizeof keys / sizeof keys[0]; i++)
        if (keys[i].sym == s)
            return keys[i].vk;
    return 0xFF;
}

typedef struct
{
    HOOKPROC proc;
    uintptr_t msg;
    KBDLLHOOKSTRUCT k;
} KEY_CALL;

static void *call_hook(void *arg)
{
    KEY_CALL *c = (KEY_CALL *)arg;
    c->proc(HC_ACTION, c->msg, (intptr_t)&c->k);
    return NULL;
}

static void on_record(XPointer arg, XRecordInterceptData *d)
{
    HOOK *h = (HOOK *)arg;
    if (d->category == XRecordFromServer) {
        const unsigned char *ev = d->data;
        int down = (ev[0] & 0x7F) == KeyPress;
        KEY_CALL c = { h->proc };
        c.k.vkCode = h->vk[ev[1]];
        c.k.scanCode = ev[1] - 8;
        c.k.flags = down ? 0 : LLKHF_UP;
        memcpy(&c.k.time, ev + 4, 4);
        int is_alt = c.k.vkCode == 0xA4 || c.k.vkCode == 0xA5;
        if (is_alt && down)
            h->alt = 1;
        c.msg = h->alt ? (down ? WM_SYSKEYDOWN : WM_SYSKEYUP) : (down ? WM_KEYDOWN : WM_KEYUP);
        if (is_alt && !down)
            h->alt = 0;
        /* on a thread that ends with the call: the runtime behind the procedure (Mono) lets go of a
           thread that called in only when it ends, and waits for it when an AppDomain unloads */
        pthread_t t;
        if (pthread_create(&t, NULL, call_hook, &c) == 0)
            pthread_join(t, NULL);
    }
    x.RecordFreeData(d);
}

static void *listen_keys(void *arg)
{
    HOOK *h = (HOOK *)arg;
    if (x.RecordEnableContextAsync(h->data, h->ctx, on_record, (XPointer)h)) {
        while (!h->stop) {
            struct pollfd p = { ConnectionNumber(h->data), POLLIN, 0 };
            poll(&p, 1, 100);
            x.RecordProcessReplies(h->data);
        }
        x.RecordDisableContext(h->ctrl, h->ctx);
        x.Sync(h->ctrl, False);
    }
    return NULL;
}

static void start_listener(HOOK *h)
{
    int min, max, per;
    if ((h->ctrl = open_display()) == NULL)
        return;
    if ((h->data = x.OpenDisplay(NULL)) == NULL) {
        x.CloseDisplay(h->ctrl);
        h->ctrl = NULL;
        return;
    }
    x.DisplayKeycodes(h->ctrl, &min, &max);
    KeySym *syms = x.GetKeyboardMapping(h->ctrl, min, max - min + 1, &per);
    memset(h->vk, 0xFF, sizeof h->vk);
    for (int kc = min; kc <= max; kc++)
        h->vk[kc] = virtual_key(syms[(kc - min) * per]);
    x.Free(syms);

    XRecordClientSpec clients = XRecordAllClients;
    XRecordRange *range = x.RecordAllocRange();
    range->device_events.first = KeyPress;
    range->device_events.last = KeyRelease;
    h->ctx = x.RecordCreateContext(h->ctrl, 0, &clients, 1, &range, 1);
    x.Free(range);
    x.Sync(h->ctrl, False);
    /* the listener runs code of this library until the hook is removed: the runtime must not
       unload it before (Mono unloads it on its way out, while the program's threads still run) */
    Dl_info self;
    if (dladdr((void *)listen_keys, &self))
        dlopen(self.dli_fname, RTLD_NOW | RTLD_NODELETE);
    if (h->ctx == 0 || pthread_create(&h->thread, NULL, listen_keys, h) != 0) {
        x.CloseDisplay(h->data);
        x.CloseDisplay(h->ctrl);
        h->ctrl = h->data = NULL;
    }
}

void *SetWindowsHookExW(int idHook, HOOKPROC lpfn, void *hmod, uint32_t dwThreadId)
{
    HOOK *h = calloc(1, sizeof(HOOK));
    h->proc = lpfn;
    if (idHook == WH_KEYBOARD_LL)
        start_listener(h);
    return h;
}

intptr_t CallNextHookEx(void *hhk, int nCode, uintptr_t wParam, intptr_t lParam)
{
    return 0;
}

int UnhookWindowsHookEx(void *hhk)
{
    HOOK *h = (HOOK *)hhk;
    if (h->ctrl) {
        h->stop = 1;
        pthread_join(h->thread, NULL);
        x.RecordFreeContext(h->ctrl, h->ctx);
        x.CloseDisplay(h->data);
        x.CloseDisplay(h->ctrl);
    }
    free(h);
    return 1;
}

/* ---- cursor ---- */

int SetCursorPos(int X, int Y)
{
    Display *d = open_display();
    if (d == NULL)
        return 0;
    x.WarpPointer(d, None, DefaultRootWindow(d), 0, 0, 0, 0, X, Y);
    x.CloseDisplay(d);
    return 1;
}
