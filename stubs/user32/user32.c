/* Stand-in for Windows' user32 (PeekMessage only), built into libUser32.so beside EvolveProjection.exe.
 * Under Mono's Windows Forms every message of the program comes from the X server, and Mono reads all that
 * waits before it raises Application.Idle: so a message waits when Mono's X connection has an event queued
 * or to be read. The connection is the display of Mono's X11 driver, found through Mono's embedding API. */
#define _GNU_SOURCE
#include <dlfcn.h>

static void *display;
static int (*events_queued)(void *display, int mode);

static void *mono_display(void)
{
	void *(*image_loaded)(const char *) = dlsym(RTLD_DEFAULT, "mono_image_loaded");
	void *(*class_from_name)(void *, const char *, const char *) = dlsym(RTLD_DEFAULT, "mono_class_from_name");
	void *(*field_from_name)(void *, const char *) = dlsym(RTLD_DEFAULT, "mono_class_get_field_from_name");
	void *(*class_vtable)(void *, void *) = dlsym(RTLD_DEFAULT, "mono_class_vtable");
	void *(*domain_get)(void) = dlsym(RTLD_DEFAULT, "mono_domain_get");
	void (*static_get_value)(void *, void *, void *) = dlsym(RTLD_DEFAULT, "mono_field_static_get_value");
	void *driver = class_from_name(image_loaded("System.Windows.Forms"), "System.Windows.Forms", "XplatUIX11");
	void *value = 0;
	static_get_value(class_vtable(domain_get(), driver), field_from_name(driver, "DisplayHandle"), &value);
	return value;
}

int PeekMessage(void *msg, void *hwnd, unsigned min, unsigned max, unsigned flags)
{
	if (!display)
	{
		display = mono_display();
		events_queued = dlsym(dlopen("libX11.so.6", RTLD_LAZY), "XEventsQueued");
	}
	return events_queued(display, 1 /* QueuedAfterReading */) > 0;
}
