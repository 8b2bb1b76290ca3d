/*
 * Stand-in for the Windows API members that FFXISwitchMon's WinAPI class declares (user32, kernel32,
 * psapi, gdi32), done on the X server that Mono's Windows Forms draw on. App.config maps those DLLs
 * here off Windows; on Windows the real API takes its place. A window handle is an X window id.
 */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <cairo.h>
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef unsigned long HWND;
typedef int (*WNDENUMPROC)(HWND hwnd, int lparam);

enum { SW_SHOWNORMAL = 1, SW_SHOWMAXIMIZED = 3, SW_SHOW = 5, SW_RESTORE = 9 };

static Display *dpy;
static XErrorHandler prev_handler;

/* Errors on our own connection (a window that has gone, say) are answered by the return values. */
static int on_error(Display *d, XErrorEvent *e)
{
    if (d == dpy) return 0;
    return prev_handler ? prev_handler(d, e) : 0;
}

static Display *display(void)
{
    if (!dpy) {
        dpy = XOpenDisplay(NULL);
        prev_handler = XSetErrorHandler(on_error);
    }
    return dpy;
}

static Atom atom(const char *name)
{
    return XInternAtom(display(), name, False);
}

/* Reads up to max 32-bit items of a window property; returns how many. */
static int get_prop(HWND w, const char *name, Atom type, long *out, int max)
{
    Atom real; int format; unsigned long n = 0, after; unsigned char *data = NULL;
    if (XGetWindowProperty(display(), w, atom(name), 0, max, False, type, &real, &format, &n, &after, &data) != Success || !data)
        return 0;
    if (format == 32 && n > 0) memcpy(out, data, n * sizeof(long)); else n = 0;
    XFree(data);
    return (int)n;
}

static HWND parent_of(HWND w, HWND *root)
{
    Window r = 0, parent = 0, *children = NULL; unsigned int n;
    if (!XQueryTree(display(), w, &r, &parent, &children, &n)) return 0;
    if (children) XFree(children);
    if (root) *root = r;
    return parent;
}

int EnumWindows(WNDENUMPROC proc, int lparam)
{
    Window r, parent, *children = NULL; unsigned int n;
    if (!XQueryTree(display(), DefaultRootWindow(display()), &r, &parent, &children, &n)) return 0;
    /* Windows goes from the top of the stacking order down. */
    for (unsigned int i = n; i > 0; i--)
        if (!proc(children[i - 1], lparam)) break;
    if (children) XFree(children);
    return 1;
}

HWND GetDesktopWindow(void)
{
    return DefaultRootWindow(display());
}

int GetParent(HWND w)
{
    HWND root = 0, parent = parent_of(w, &root);
    return parent == root ? 0 : (int)parent;
}

int GetClassName(HWND w, char *buf, int max)
{
    XClassHint hint = { NULL, NULL };
    int len = 0;
    if (max <= 0 || !XGetClassHint(display(), w, &hint)) return 0;
    if (hint.res_class) {
        snprintf(buf, max, "%s", hint.res_class);
        len = strlen(buf);
    }
    if (hint.res_name) XFree(hint.res_name);
    if (hint.res_class) XFree(hint.res_class);
    return len;
}

unsigned int GetWindowThreadProcessId(HWND w, unsigned int *pid)
{
    long value = 0;
    if (!w || !get_prop(w, "_NET_WM_PID", XA_CARDINAL, &value, 1)) value = 0;
    if (pid) *pid = (unsigned int)value;
    return (unsigned int)value;
}

unsigned int GetCurrentThreadId(void)
{
    return (unsigned int)getpid();
}

/* A process handle is the pid, while the process exists. */
long OpenProcess(unsigned int rights, int inherit, unsigned int pid)
{
    char path[32];
    snprintf(path, sizeof path, "/proc/%u", pid);
    return pid && access(path, F_OK) == 0 ? (long)pid : 0;
}

int EnumProcessModules(long process, unsigned int *modules, unsigned int cb, unsigned int *needed)
{
    if (cb >= sizeof(unsigned int)) modules[0] = 1;   /* the main module */
    if (needed) *needed = sizeof(unsigned int);
    return process != 0;
}

unsigned int GetModuleBaseName(long process, long module, char *buf, unsigned int size)
{
    char path[32];
    FILE *f;
    size_t len;
    snprintf(path, sizeof path, "/proc/%ld/comm", process);
    if (size == 0 || !(f = fopen(path, "r"))) return 0;
    if (!fgets(buf, size, f)) buf[0] = 0;
    fclose(f);
    len = strcspn(buf, "\n");
    buf[len] = 0;
    return (unsigned int)len;
}

int CloseHandle(long handle)
{
    return 1;
}

HWND GetForegroundWindow(void)
{
    Window focus; int revert; HWND w, root = 0, parent;
    XGetInputFocus(display(), &focus, &revert);
    if (focus == None || focus == PointerRoot) return 0;
    for (w = focus; (parent = parent_of(w, &root)) && parent != root; w = parent) ;
    return parent ? w : 0;
}

static int is_viewable(HWND w)
{
    XWindowAttributes a;
    return XGetWindowAttributes(display(), w, &a) && a.map_state == IsViewable;
}

int BringWindowToTop(HWND w)
{
    XRaiseWindow(display(), w);
    if (is_viewable(w)) XSetInputFocus(display(), w, RevertToParent, CurrentTime);
    XSync(display(), False);
    return 1;
}

int SetForegroundWindow(HWND w)
{
    return BringWindowToTop(w);
}

int AttachThreadInput(unsigned int attach, unsigned int attach_to, int on)
{
    return 1;
}

int IsIconic(HWND w)
{
    XWindowAttributes a;
    return XGetWindowAttributes(display(), w, &a) && a.map_state == IsUnmapped;
}

int IsZoomed(HWND w)
{
    long state[16];
    int n = get_prop(w, "_NET_WM_STATE", XA_ATOM, state, 16);
    for (int i = 0; i < n; i++)
        if ((Atom)state[i] == atom("_NET_WM_STATE_MAXIMIZED_VERT") || (Atom)state[i] == atom("_NET_WM_STATE_MAXIMIZED_HORZ"))
            return 1;
    return 0;
}

int ShowWindow(HWND w, int cmd)
{
    Display *d = display();
    XWindowAttributes a;
    long geometry[4];
    if (!XGetWindowAttributes(d, w, &a)) return 0;
    if (cmd == SW_SHOWMAXIMIZED && !IsZoomed(w)) {
        long state[2] = { atom("_NET_WM_STATE_MAXIMIZED_VERT"), atom("_NET_WM_STATE_MAXIMIZED_HORZ") };
        long kept[4] = { a.x, a.y, a.width, a.height };
        XChangeProperty(d, w, atom("_WINAPI_RESTORE_GEOMETRY"), XA_INTEGER, 32, PropModeReplace, (unsigned char *)kept, 4);
        XChangeProperty(d, w, atom("_NET_WM_STATE"), XA_ATOM, 32, PropModeReplace, (unsigned char *)state, 2);
        XMoveResizeWindow(d, w, 0, 0, WidthOfScreen(a.screen), HeightOfScreen(a.screen));
    }
    else if (cmd == SW_RESTORE && get_prop(w, "_WINAPI_RESTORE_GEOMETRY", XA_INTEGER, geometry, 4) == 4) {
        XMoveResizeWindow(d, w, geometry[0], geometry[1], geometry[2], geometry[3]);
        XDeleteProperty(d, w, atom("_WINAPI_RESTORE_GEOMETRY"));
        XDeleteProperty(d, w, atom("_NET_WM_STATE"));
    }
    XMapRaised(d, w);
    XSync(d, False);
    return a.map_state != IsUnmapped;
}

int GetTickCount(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (int)(ts.tv_sec * 1000 + ts.tv_nsec / 1000000);
}

/* Under Mono, Graphics.GetHdc() hands out libgdiplus' Graphics, whose first fields are an int and its cairo_t. */
struct gdip_graphics { int backend; cairo_t *ct; };

int StretchBlt(struct gdip_graphics *dest, int xd, int yd, int wd, int hd,
               struct gdip_graphics *src, int xs, int ys, int ws, int hs, unsigned int rop)
{
    cairo_t *ct;
    if (!dest || !src || ws == 0 || hs == 0) return 0;
    ct = dest->ct;
    cairo_save(ct);
    cairo_identity_matrix(ct);
    cairo_rectangle(ct, xd, yd, wd, hd);
    cairo_clip(ct);
    cairo_translate(ct, xd, yd);
    cairo_scale(ct, (double)wd / ws, (double)hd / hs);
    cairo_set_source_surface(ct, cairo_get_target(src->ct), -xs, -ys);
    cairo_set_operator(ct, CAIRO_OPERATOR_SOURCE);   /* SRCCOPY */
    cairo_paint(ct);
    cairo_restore(ct);
    cairo_surface_flush(cairo_get_target(ct));
    return cairo_status(ct) == CAIRO_STATUS_SUCCESS;
}
