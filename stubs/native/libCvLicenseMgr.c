/* Stand-in for the setup's license manager, which can't be had here. It always refuses, whatever
   the input: no license is ever valid, installed or applied. */
#include <stdio.h>
#include <string.h>

static char focus[256];
static const char *reason = "License manager is not available on this setup";

void LicSetFocus2(const char *name)
{
    snprintf(focus, sizeof focus, "%s", name ? name : "");
    fprintf(stderr, "LicSetFocus2 focus=[%s]\n", focus);
}

int IsInstalledLicenseValid(char *errorMsg)
{
    fprintf(stderr, "IsInstalledLicenseValid focus=[%s]\n", focus);
    strcpy(errorMsg, reason);
    return 0;
}

unsigned int InstallCSLicense(const char *licFilePath, unsigned long long *removeKey, char *errorMsg)
{
    fprintf(stderr, "InstallCSLicense focus=[%s] file=[%s]\n", focus, licFilePath ? licFilePath : "");
    strcpy(errorMsg, reason);
    return 1;
}

int ApplyCSIDLicense(char *errorMsg)
{
    fprintf(stderr, "ApplyCSIDLicense focus=[%s]\n", focus);
    strcpy(errorMsg, reason);
    return 0;
}
