/* Stand-in for the setup's patch manager library, which can't be had here: logs the call and succeeds. */
#include <stdio.h>

int SyncCacheAndDB_2(const char *focus, int cacheValid, int syncUpMode)
{
    fprintf(stderr, "SyncCacheAndDB_2 focus=[%s] cacheValid=[%d] syncUpMode=[%d]\n", focus ? focus : "", cacheValid, syncUpMode);
    return 1;
}
