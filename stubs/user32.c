/* Stand-in for Windows' user32.dll (the window manager), built as libuser32.so: only the calls that the add-in
   makes. It prints each call to stderr and keeps the foreground window, at first the window whose button was clicked. */
#include <stdint.h>
#include <stdio.h>

static intptr_t foreground = 1;

void keybd_event(unsigned vk, unsigned scan, unsigned flags, unsigned extra)
{
    fprintf(stderr, "keybd_event %u %s\n", vk, flags & 2 ? "up" : "down");
}

int IsIconic(intptr_t window) { return 0; }

int ShowWindowAsync(intptr_t window, int show)
{
    fprintf(stderr, "ShowWindowAsync %ld %d\n", (long)window, show);
    return 1;
}

intptr_t GetForegroundWindow(void) { return foreground; }

/* Each window has a thread of its own. */
intptr_t GetWindowThreadProcessId(intptr_t window, intptr_t process) { return window; }

intptr_t AttachThreadInput(intptr_t thread, intptr_t to, int attach)
{
    fprintf(stderr, "AttachThreadInput %ld %ld %d\n", (long)thread, (long)to, attach);
    return 1;
}

int SetForegroundWindow(intptr_t window)
{
    fprintf(stderr, "SetForegroundWindow %ld\n", (long)window);
    foreground = window;
    return 1;
}
