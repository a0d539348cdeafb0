/* Stand-in for the setup's name change library, which can't be had here: logs the call and succeeds. */
#include <stdio.h>

int DoCommServeNameChange(const char *newClientName, const char *oldClientName, const char *newHostName, const char *oldHostName)
{
    fprintf(stderr, "DoCommServeNameChange newClientName=[%s] oldClientName=[%s] newHostName=[%s] oldHostName=[%s]\n",
            newClientName ? newClientName : "", oldClientName ? oldClientName : "",
            newHostName ? newHostName : "", oldHostName ? oldHostName : "");
    return 1;
}
