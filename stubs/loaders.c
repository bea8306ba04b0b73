/*
 * Stand-in for the vendor's native flashing DLLs (mmarm7isp.dll, mmarm7.dll, stm32.dll), built
 * as libmmarm7isp.so with libmmarm7.so and libstm32.so linked to it. No device is here: each
 * Download walks the HEX file line by line and reports through the callback as a flashing would.
 * The first callback carries "Downloading FILE (port index N)", then one callback per line with
 * progress = lines done x 100 / lines. After each callback it stops with 3 when cancelRequested
 * is set. Returns 1 when the file can't be read, 2 at a line that does not start with ':', 0 when
 * every line went. The structs follow the C# layouts in 003_GalroRaWinMLib/src/Loaders.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#pragma pack(push, 4)
typedef struct {
	int port, baud, databits, parity, stopbits, echo, flow;
} COMM_SETTINGS;

typedef struct {
	COMM_SETTINGS commSettings;
	int commHandle;
	void *runModeCmd;
	int reserved[5];
} LOADER_SETTINGS;
#pragma pack(pop)

typedef struct {
	int prevProgressStatus;
	int lastProgressStatus;
	int cancelRequested;
	char *outputMsg;
	int setMode;
	int reserved2, reserved3, reserved4, reserved5;
} LoaderCallback;

typedef void (*loader_callback)(int progress, LoaderCallback *data);

/* The marshaller frees the message it was given and leaves its own copy, which goes here. */
static int report(loader_callback callback, LoaderCallback *data, int progress, const char *msg)
{
	free(data->outputMsg);
	data->outputMsg = msg ? strdup(msg) : NULL;
	data->prevProgressStatus = data->lastProgressStatus;
	data->lastProgressStatus = progress;
	callback(progress, data);
	return data->cancelRequested;
}

static int download(LOADER_SETTINGS *settings, const char *file, loader_callback callback)
{
	LoaderCallback data;
	char line[1024], msg[1200];
	int lines = 0, done = 0, result = 0;
	FILE *f = fopen(file, "r");

	if (!f)
		return 1;
	while (fgets(line, sizeof line, f))
		lines++;
	rewind(f);

	memset(&data, 0, sizeof data);
	snprintf(msg, sizeof msg, "Downloading %s (port index %d)", file, settings->commSettings.port);
	if (report(callback, &data, 0, msg))
		result = 3;
	while (!result && fgets(line, sizeof line, f)) {
		if (line[0] != ':') {
			result = 2;
			break;
		}
		done++;
		if (report(callback, &data, done * 100 / lines, NULL))
			result = 3;
	}
	fclose(f);
	free(data.outputMsg);
	return result;
}

int MMARM7ISP_Download(LOADER_SETTINGS *settings, const char *file, loader_callback callback)
{
	return download(settings, file, callback);
}

int MMARM7_Download(LOADER_SETTINGS *settings, const char *file, loader_callback callback)
{
	return download(settings, file, callback);
}

int STM32_Download(LOADER_SETTINGS *settings, const char *file, loader_callback callback)
{
	return download(settings, file, callback);
}
