/*
 * Stand-in for Ingenico's PCLService.dll (the PCL bridge that exposes a USB / Bluetooth / Wi-Fi
 * pinpad as local TCP ports), built as libPCLService.so so Mono resolves
 * [DllImport("PCLService.dll")] in 016 WindowsPclManager.PclManager.
 * Only the functions 016 calls: startPclService, stopPclService, serverStatus, addDynamicBridge.
 * There is no device link to bridge here: the terminal stand-in (stubs/PinpadTerminal) listens on
 * the bridged ports 1080 / 1081 itself, so this library keeps the service state and the bridges
 * asked for.
 */
#include <stdio.h>
#include <string.h>

static int running = 0;
static int bridges[16];
static int bridgeCount = 0;

int startPclService(void)
{
    running = 1;
    return 1;
}

int stopPclService(void)
{
    running = 0;
    bridgeCount = 0;
    return 1;
}

/* Writes the service state into result (016 passes a StringBuilder of capacity 10). */
int serverStatus(char *result)
{
    if (result == NULL)
        return 0;
    if (!running) {
        result[0] = '\0';
        return 0;
    }
    snprintf(result, 10, "RUNNING");
    return 1;
}

/* 0 = bridge added; -1 = service not running or no room. A port already bridged is kept once. */
int addDynamicBridge(int port, int direction)
{
    int i;
    (void)direction;
    if (!running || bridgeCount >= (int)(sizeof(bridges) / sizeof(bridges[0])))
        return -1;
    for (i = 0; i < bridgeCount; i++)
        if (bridges[i] == port)
            return 0;
    bridges[bridgeCount++] = port;
    return 0;
}
