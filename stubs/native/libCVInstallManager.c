/* Stand-in for the setup's install manager (cluster conversion), which can't be had here: logs the call and succeeds. */
#include <stdio.h>

int MigrateStandAloneToClusterCS_2(const char *focus, const char *csHostName, const char *phyNodes)
{
    fprintf(stderr, "MigrateStandAloneToClusterCS_2 focus=[%s] csHostName=[%s] phyNodes=[%s]\n", focus ? focus : "", csHostName ? csHostName : "", phyNodes ? phyNodes : "");
    return 0;
}

int MarkDeleteAllCSPhysicalClients(const char *focus, const char *csHostName)
{
    fprintf(stderr, "MarkDeleteAllCSPhysicalClients focus=[%s] csHostName=[%s]\n", focus ? focus : "", csHostName ? csHostName : "");
    return 0;
}

int MigrateClusterToNewCluster_2(const char *focus, const char *csHostName, const char *phyNodes)
{
    fprintf(stderr, "MigrateClusterToNewCluster_2 focus=[%s] csHostName=[%s] phyNodes=[%s]\n", focus ? focus : "", csHostName ? csHostName : "", phyNodes ? phyNodes : "");
    return 0;
}
