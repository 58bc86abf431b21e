/*
 * Stand-in for the parts of Windows' user32.dll that KeyShield imports, for Mono on X11; the
 * dllmap in App.config sends user32.dll here. SetWindowsHookEx starts one thread on the X RECORD
 * extension (libXtst) that hands every key and pointer event of the display to the installed
 * WH_KEYBOARD_LL / WH_MOUSE_LL procedure with a KBDLLHOOKSTRUCT or MSLLHOOKSTRUCT. X delivers the
 * input to its window whatever the procedure returns, so a hook here cannot swallow input. The
 * other functions answer plainly: a hotkey registers, no window is found, a message is not posted.
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <sys/select.h>
#include <X11/XKBlib.h>
#include <X11/Xlib.h>
#include <X11/Xproto.h>
#include <X11/extensions/record.h>
#include <X11/keysym.h>

typedef intptr_t (*HOOKPROC)(int nCode, intptr_t wParam, intptr_t lParam);

typedef struct { uint32_t vkCode, scanCode, flags, time; uintptr_t dwExtraInfo; } KBDLLHOOKSTRUCT;
typedef struct { int32_t x, y; uint32_t mouseData, flags, time; uintptr_t dwExtraInfo; } MSLLHOOKSTRUCT;

enum { WH_KEYBOARD_LL = 13, WH_MOUSE_LL = 14 };
enum { WM_KEYDOWN = 0x100, WM_KEYUP = 0x101, WM_SYSKEYDOWN = 0x104, WM_SYSKEYUP = 0x105 };
enum { WM_MOUSEMOVE = 0x200, WM_LBUTTONDOWN = 0x201, WM_LBUTTONUP = 0x202, WM_RBUTTONDOWN = 0x204,
       WM_RBUTTONUP = 0x205, WM_MBUTTONDOWN = 0x207, WM_MBUTTONUP = 0x208, WM_MOUSEWHEEL = 0x20A,
       WM_XBUTTONDOWN = 0x20B, WM_XBUTTONUP = 0x20C, WM_MOUSEHWHEEL = 0x20E };
enum { LLKHF_ALTDOWN = 0x20, LLKHF_UP = 0x80, WHEEL_DELTA = 120 };

static HOOKPROC procs[2];          /* [0] keyboard, [1] mouse */
static Display *control;           /* creates and ends the RECORD context */
static Display *keymap;            /* keycode to keysym, used by the record thread only */
static Display *data;              /* delivers the recorded events to the record thread */
static XRecordContext context;
static pthread_t thread;
static int running;
static volatile int stopping;

/* Maps an unshifted keysym to its Windows virtual-key code; 0 when it has none here. */
static uint32_t vk_from_keysym(KeySym s)
{
    if (s >= XK_a && s <= XK_z) return 'A' + (uint32_t)(s - XK_a);
    if (s >= XK_0 && s <= XK_9) return '0' + (uint32_t)(s - XK_0);
    if (s >= XK_F1 && s <= XK_F12) return 0x70 + (uint32_t)(s - XK_F1);
    switch (s) {
    case XK_BackSpace: return 0x08;   case XK_Tab: return 0x09;        case XK_Return: return 0x0D;
    case XK_Pause: return 0x13;       case XK_Caps_Lock: return 0x14;  case XK_Escape: return 0x1B;
    case XK_space: return 0x20;       case XK_Prior: return 0x21;      case XK_Next: return 0x22;
    case XK_End: return 0x23;         case XK_Home: return 0x24;       case XK_Left: return 0x25;
    case XK_Up: return 0x26;          case XK_Right: return 0x27;      case XK_Down: return 0x28;
    case XK_Print: return 0x2C;       case XK_Insert: return 0x2D;     case XK_Delete: return 0x2E;
    case XK_Super_L: return 0x5B;     case XK_Super_R: return 0x5C;    case XK_Scroll_Lock: return 0x91;
    case XK_Shift_L: return 0xA0;     case XK_Shift_R: return 0xA1;    case XK_Control_L: return 0xA2;
    case XK_Control_R: return 0xA3;   case XK_Alt_L: return 0xA4;      case XK_Alt_R: return 0xA5;
    case XK_semicolon: return 0xBA;   case XK_equal: return 0xBB;      case XK_comma: return 0xBC;
    case XK_minus: return 0xBD;       case XK_period: return 0xBE;     case XK_slash: return 0xBF;
    case XK_grave: return 0xC0;       case XK_bracketleft: return 0xDB; case XK_backslash: return 0xDC;
    case XK_bracketright: return 0xDD; case XK_apostrophe: return 0xDE;
    default: return 0;
    }
}

static void on_key(const xEvent *ev, int up)
{
    KBDLLHOOKSTRUCT k = {0};
    k.vkCode = vk_from_keysym(XkbKeycodeToKeysym(keymap, ev->u.u.detail, 0, 0));
    k.scanCode = ev->u.u.detail - 8;
    k.time = ev->u.keyButtonPointer.time;
    int alt = (ev->u.keyButtonPointer.state & Mod1Mask) || k.vkCode == 0xA4 || k.vkCode == 0xA5;
    k.flags = (alt ? LLKHF_ALTDOWN : 0) | (up ? LLKHF_UP : 0);
    int msg = alt ? (up ? WM_SYSKEYUP : WM_SYSKEYDOWN) : (up ? WM_KEYUP : WM_KEYDOWN);
    if (procs[0]) procs[0](0, msg, (intptr_t)&k);
}

static void on_pointer(const xEvent *ev, int type)
{
    MSLLHOOKSTRUCT m = {0};
    m.x = ev->u.keyButtonPointer.rootX;
    m.y = ev->u.keyButtonPointer.rootY;
    m.time = ev->u.keyButtonPointer.time;
    int msg = WM_MOUSEMOVE, button = ev->u.u.detail, down = type == ButtonPress;
    if (type != MotionNotify) {
        switch (button) {
        case 1: msg = down ? WM_LBUTTONDOWN : WM_LBUTTONUP; break;
        case 2: msg = down ? WM_MBUTTONDOWN : WM_MBUTTONUP; break;
        case 3: msg = down ? WM_RBUTTONDOWN : WM_RBUTTONUP; break;
        case 4: case 5: case 6: case 7:
            /* X reports a wheel step as a press and a release of buttons 4 to 7; the press is the step. */
            if (!down) return;
            msg = button < 6 ? WM_MOUSEWHEEL : WM_MOUSEHWHEEL;
            m.mouseData = (uint32_t)(uint16_t)(button == 4 || button == 7 ? WHEEL_DELTA : -WHEEL_DELTA) << 16;
            break;
        default:
            msg = down ? WM_XBUTTONDOWN : WM_XBUTTONUP;
            m.mouseData = (uint32_t)((button == 8 ? 1 : 2) << 16);
        }
    }
    if (procs[1]) procs[1](0, msg, (intptr_t)&m);
}

static void on_record(XPointer unused, XRecordInterceptData *data)
{
    (void)unused;
    if (data->category == XRecordFromServer) {
        const xEvent *ev = (const xEvent *)data->data;
        int type = ev->u.u.type & 0x7F;
        if (type == KeyPress || type == KeyRelease) on_key(ev, type == KeyRelease);
        else if (type >= ButtonPress && type <= MotionNotify) on_pointer(ev, type);
    }
    XRecordFreeData(data);
}

/* Polls the data connection, so that stop_recording ends the thread whatever state it is in. */
static void *record_thread(void *unused)
{
    (void)unused;
    int fd = ConnectionNumber(data);
    while (!stopping) {
        fd_set ready;
        FD_ZERO(&ready);
        FD_SET(fd, &ready);
        struct timeval wait = {0, 100000};
        select(fd + 1, &ready, NULL, NULL, &wait);
        XRecordProcessReplies(data);
    }
    return NULL;
}

static int start_recording(void)
{
    int major, minor;
    if (!(control = XOpenDisplay(NULL)) || !(keymap = XOpenDisplay(NULL)) || !(data = XOpenDisplay(NULL))) return 0;
    if (!XRecordQueryVersion(control, &major, &minor)) return 0;
    XRecordClientSpec clients = XRecordAllClients;
    XRecordRange *range = XRecordAllocRange();
    range->device_events.first = KeyPress;
    range->device_events.last = MotionNotify;
    context = XRecordCreateContext(control, 0, &clients, 1, &range, 1);
    XFree(range);
    XSync(control, False);
    if (!context || !XRecordEnableContextAsync(data, context, on_record, NULL)) return 0;
    stopping = 0;
    if (pthread_create(&thread, NULL, record_thread, NULL) != 0) return 0;
    running = 1;
    return 1;
}

static void stop_recording(void)
{
    stopping = 1;
    pthread_join(thread, NULL);
    XRecordDisableContext(control, context);
    XRecordFreeContext(control, context);
    XSync(control, False);
    XCloseDisplay(data);
    XCloseDisplay(keymap);
    XCloseDisplay(control);
    running = 0;
}

void *SetWindowsHookEx(int idHook, HOOKPROC lpfn, void *hMod, uint32_t dwThreadId)
{
    (void)hMod; (void)dwThreadId;
    if ((idHook != WH_KEYBOARD_LL && idHook != WH_MOUSE_LL) || !lpfn) { errno = 87; return NULL; }
    if (!running && !start_recording()) { errno = 126; return NULL; }
    procs[idHook - WH_KEYBOARD_LL] = lpfn;
    return (void *)(intptr_t)idHook;
}

int UnhookWindowsHookEx(void *hhk)
{
    intptr_t id = (intptr_t)hhk;
    if (id != WH_KEYBOARD_LL && id != WH_MOUSE_LL) return 0;
    procs[id - WH_KEYBOARD_LL] = NULL;
    if (running && !procs[0] && !procs[1]) stop_recording();
    return 1;
}

intptr_t CallNextHookEx(void *hhk, int nCode, intptr_t wParam, intptr_t lParam)
{
    (void)hhk; (void)nCode; (void)wParam; (void)lParam;
    return 0;
}

int RegisterHotKey(void *hWnd, int id, int fsModifiers, int vk)
{
    (void)hWnd; (void)id; (void)fsModifiers; (void)vk;
    return 1;
}

int UnregisterHotKey(void *hWnd, int id)
{
    (void)hWnd; (void)id;
    return 1;
}

void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
    (void)lpClassName; (void)lpWindowName;
    return NULL;
}

int PostMessage(void *hWnd, int msg, intptr_t wParam, intptr_t lParam)
{
    (void)hWnd; (void)msg; (void)wParam; (void)lParam;
    return 0;
}

int SetWindowPos(void *hWnd, void *hWndInsertAfter, int x, int y, int cx, int cy, uint32_t uFlags)
{
    (void)hWnd; (void)hWndInsertAfter; (void)x; (void)y; (void)cx; (void)cy; (void)uFlags;
    return 1;
}
