/* Stand-in for the tablet driver WinTab32.dll, built as an ELF shared object under that
 * name. It is no real driver and talks to no device: the pen's samples come from the text
 * file named by WINTAB_PEN, one a line, "x y pressure buttons cursor". It keeps the open
 * contexts and their overlap order, and posts WT_PACKET to the owning window the way Mono's
 * WinForms on X11 takes a posted message. */
#include <X11/Xlib.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define DEFCONTEXT 3
#define WT_PACKET 0x7FF0
#define CXO_MESSAGES 0x4
#define PK_BUTTONS 0x40
#define MAX_CONTEXTS 64
#define MAX_SAMPLES 1024

typedef struct {
    uint16_t lcName[40];
    uint32_t lcOptions, lcStatus, lcLocks, lcMsgBase, lcDevice, lcPktRate;
    uint32_t lcPktData, lcPktMode, lcMoveMask, lcBtnDnMask, lcBtnUpMask;
    int32_t lcInOrgX, lcInOrgY, lcInOrgZ, lcInExtX, lcInExtY, lcInExtZ;
    int32_t lcOutOrgX, lcOutOrgY, lcOutOrgZ, lcOutExtX, lcOutExtY, lcOutExtZ;
    int32_t lcSensX, lcSensY, lcSensZ, lcSysMode;
    int32_t lcSysOrgX, lcSysOrgY, lcSysExtX, lcSysExtY, lcSysSensX, lcSysSensY;
} LOGCONTEXTW;

typedef struct {
    uintptr_t handle; /* 0: a free slot */
    void *hWnd;
    LOGCONTEXTW lc;
    int enabled;
    long order; /* the highest is on top */
} Context;

typedef struct { int x, y, pressure, buttons, cursor; } Sample;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Context contexts[MAX_CONTEXTS];
static uintptr_t last_handle;
static long top_order, bottom_order;
static Sample samples[MAX_SAMPLES + 1]; /* sample n at index n; index 0 is the pen at rest */
static int sample_count;
static int poster_started;
static Display *poster_display;
static XErrorHandler previous_handler;

static Context *find(void *h)
{
    for (int i = 0; i < MAX_CONTEXTS; i++)
        if (h && contexts[i].handle == (uintptr_t)h)
            return &contexts[i];
    return NULL;
}

/* The topmost enabled context: the one that owns the pen's samples. */
static Context *owner(void)
{
    Context *best = NULL;
    for (int i = 0; i < MAX_CONTEXTS; i++)
        if (contexts[i].handle && contexts[i].enabled && (!best || contexts[i].order > best->order))
            best = &contexts[i];
    return best;
}

static void read_samples(void)
{
    const char *path = getenv("WINTAB_PEN");
    FILE *f = path ? fopen(path, "r") : NULL;
    Sample s;
    sample_count = 0;
    if (!f) return;
    while (sample_count < MAX_SAMPLES &&
           fscanf(f, "%d %d %d %d %d", &s.x, &s.y, &s.pressure, &s.buttons, &s.cursor) == 5)
        samples[++sample_count] = s;
    fclose(f);
}

/* The values of the ten fields, in Wintab's order: STATUS, TIME, CHANGED, SERIAL_NUMBER,
 * CURSOR, BUTTONS, X, Y, Z, NORMAL_PRESSURE; CHANGED is filled in by the caller. */
static void fields(int n, uint32_t v[10])
{
    Sample *s = &samples[n];
    uint32_t all[10] = { 0, (uint32_t)n * 5, 0, (uint32_t)n, (uint32_t)s->cursor,
                         (uint32_t)s->buttons, (uint32_t)s->x, (uint32_t)s->y, 0,
                         (uint32_t)s->pressure };
    memcpy(v, all, sizeof all);
}

/* A window that is gone loses its message, as PostMessage fails on Windows; the errors of
 * other connections go to the handler that was there before. */
static int on_error(Display *d, XErrorEvent *e)
{
    return d == poster_display ? 0 : previous_handler(d, e);
}

static void *post_samples(void *unused)
{
    (void)unused;
    Atom post_atom = XInternAtom(poster_display, "_SWF_PostMessageAtom", False);
    for (int n = 1;; n++) {
        XEvent ev;
        Context *c;
        usleep(50000);
        pthread_mutex_lock(&lock);
        if (n > sample_count) {
            pthread_mutex_unlock(&lock);
            break;
        }
        c = owner();
        if (c && (c->lc.lcOptions & CXO_MESSAGES)) {
            memset(&ev, 0, sizeof ev);
            ev.xclient.type = ClientMessage;
            ev.xclient.window = (Window)c->hWnd;
            ev.xclient.message_type = post_atom;
            ev.xclient.format = 32;
            ev.xclient.data.l[0] = (long)c->hWnd;
            ev.xclient.data.l[1] = WT_PACKET;
            ev.xclient.data.l[2] = n;
            ev.xclient.data.l[3] = (long)c->handle;
            XSendEvent(poster_display, (Window)c->hWnd, False, 0, &ev);
            XFlush(poster_display);
        }
        pthread_mutex_unlock(&lock);
    }
    XCloseDisplay(poster_display);
    return NULL;
}

uint32_t WTInfoW(uint32_t category, uint32_t index, void *buf)
{
    static const char name[] = "Stand-in tablet";
    LOGCONTEXTW lc;
    (void)index;
    if (category != DEFCONTEXT) return 0;
    if (!buf) return sizeof lc;
    memset(&lc, 0, sizeof lc);
    for (int i = 0; name[i]; i++) lc.lcName[i] = (uint16_t)name[i];
    lc.lcOptions = 0x1; /* SYSTEM */
    lc.lcPktRate = 200;
    lc.lcPktData = lc.lcMoveMask = 0x80 | 0x100 | PK_BUTTONS; /* X, Y, BUTTONS */
    lc.lcBtnDnMask = lc.lcBtnUpMask = 0xFFFFFFFF;
    lc.lcInExtX = lc.lcOutExtX = 15200;
    lc.lcInExtY = lc.lcOutExtY = 9500;
    lc.lcInExtZ = lc.lcOutExtZ = 1024;
    lc.lcSysExtX = 1920;
    lc.lcSysExtY = 1080;
    memcpy(buf, &lc, sizeof lc);
    return sizeof lc;
}

void *WTOpenW(void *hWnd, LOGCONTEXTW *lc, int enable)
{
    Context *c = NULL;
    void *h = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_CONTEXTS && !c; i++)
        if (!contexts[i].handle) c = &contexts[i];
    if (c) {
        c->handle = ++last_handle;
        c->hWnd = hWnd;
        c->lc = *lc;
        c->enabled = enable;
        c->order = ++top_order;
        h = (void *)c->handle;
        read_samples();
        if ((lc->lcOptions & CXO_MESSAGES) && !poster_started) {
            pthread_t thread;
            poster_started = 1;
            poster_display = XOpenDisplay(NULL);
            if (poster_display) {
                previous_handler = XSetErrorHandler(on_error);
                pthread_create(&thread, NULL, post_samples, NULL);
                pthread_detach(thread);
            }
        }
    }
    pthread_mutex_unlock(&lock);
    return h;
}

int WTClose(void *h)
{
    pthread_mutex_lock(&lock);
    Context *c = find(h);
    if (c) c->handle = 0;
    pthread_mutex_unlock(&lock);
    return c != NULL;
}

int WTPacket(void *h, uint32_t serial, void *buf)
{
    uint32_t now[10], before[10], *out = buf;
    pthread_mutex_lock(&lock);
    Context *c = find(h);
    int ok = c && c == owner() && serial >= 1 && serial <= (uint32_t)sample_count;
    if (ok) {
        uint32_t data = c->lc.lcPktData, changed = 0;
        fields(serial, now);
        fields(serial - 1, before);
        for (int bit = 0; bit < 10; bit++)
            if ((data & (2u << bit)) && (serial == 1 || now[bit] != before[bit]))
                changed |= 2u << bit;
        now[2] = changed;
        if (c->lc.lcPktMode & PK_BUTTONS) {
            uint32_t diff = now[5] ^ before[5], button = 0;
            if (!diff) now[5] = 0;
            else {
                while (!(diff & (1u << button))) button++;
                now[5] = ((now[5] & (1u << button)) ? 2u : 1u) << 16 | button;
            }
        }
        for (int bit = 0; bit < 10; bit++)
            if (data & (2u << bit)) *out++ = now[bit];
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int WTEnable(void *h, int enable)
{
    pthread_mutex_lock(&lock);
    Context *c = find(h);
    if (c) c->enabled = enable;
    pthread_mutex_unlock(&lock);
    return c != NULL;
}

int WTOverlap(void *h, int to_top)
{
    pthread_mutex_lock(&lock);
    Context *c = find(h);
    if (c) c->order = to_top ? ++top_order : --bottom_order;
    pthread_mutex_unlock(&lock);
    return c != NULL;
}

int WTConfig(void *h, void *hWnd)
{
    pthread_mutex_lock(&lock);
    Context *c = find(h);
    if (c) fprintf(stderr, "WinTab32 stand-in: no configuration dialog for context %lu (window %p)\n",
                   (unsigned long)c->handle, hWnd);
    pthread_mutex_unlock(&lock);
    return c != NULL;
}
