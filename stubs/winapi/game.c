/*
 * Stand-in for a game window: built as pol.exe (Final Fantasy XI) and copied to ffxiv.exe (XIV), so that
 * /proc/<pid>/comm carries the name the monitor looks for. Usage: pol.exe [TITLE [CLASS]]; CLASS is the
 * WM_CLASS class (FFXiClass by default, FFXIVGAME for XIV). It draws its title large and runs until closed.
 */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <cairo.h>
#include <cairo-xlib.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    const char *title = argc > 1 ? argv[1] : "Final Fantasy XI";
    char *cls = argc > 2 ? argv[2] : "FFXiClass";
    Display *d = XOpenDisplay(NULL);
    if (!d) return 1;
    int width = 640, height = 480, s = DefaultScreen(d);
    Window w = XCreateSimpleWindow(d, RootWindow(d, s), 0, 0, width, height, 0, 0, 0);
    XClassHint hint = { "game", cls };
    long pid = getpid();
    Atom wm_delete = XInternAtom(d, "WM_DELETE_WINDOW", False);

    XSetClassHint(d, w, &hint);
    XStoreName(d, w, title);
    XChangeProperty(d, w, XInternAtom(d, "_NET_WM_PID", False), XA_CARDINAL, 32, PropModeReplace, (unsigned char *)&pid, 1);
    XSetWMProtocols(d, w, &wm_delete, 1);
    XSelectInput(d, w, ExposureMask | StructureNotifyMask);
    XMapWindow(d, w);

    cairo_surface_t *surface = cairo_xlib_surface_create(d, w, DefaultVisual(d, s), width, height);
    for (;;) {
        XEvent e;
        XNextEvent(d, &e);
        if (e.type == ClientMessage && (Atom)e.xclient.data.l[0] == wm_delete) break;
        if (e.type == ConfigureNotify) {
            width = e.xconfigure.width;
            height = e.xconfigure.height;
            cairo_xlib_surface_set_size(surface, width, height);
        }
        if (e.type != Expose && e.type != ConfigureNotify) continue;
        cairo_t *cr = cairo_create(surface);
        cairo_text_extents_t ext;
        cairo_set_source_rgb(cr, 0.125, 0.25, 0.5);
        cairo_paint(cr);
        cairo_set_source_rgb(cr, 1, 1, 1);
        cairo_set_font_size(cr, height / 6.0);
        cairo_text_extents(cr, title, &ext);
        cairo_move_to(cr, (width - ext.width) / 2 - ext.x_bearing, (height - ext.height) / 2 - ext.y_bearing);
        cairo_show_text(cr, title);
        cairo_destroy(cr);
        cairo_surface_flush(surface);
        XFlush(d);
    }
    cairo_surface_destroy(surface);
    XCloseDisplay(d);
    return 0;
}
