/*
 * Stand-in for Ingenico's PclUtilities.dll, built as libPclUtilities.so so Mono resolves
 * [DllImport("PclUtilities.dll")] in 016 WindowsPclManager.PclManager.
 * Only activateUSBDevice, the one function 016 calls (PclManager.ActivatePclPort): it records
 * the companion port that was activated; an empty name cannot be activated.
 */
#include <string.h>

static char activated[64];

int activateUSBDevice(const char *pCom)
{
    if (pCom == NULL || pCom[0] == '\0')
        return 0;
    strncpy(activated, pCom, sizeof(activated) - 1);
    return 1;
}
