/*
 * Values follow declaration order: pullSync 0, pushSync 1, thinAgentSync 2.
 */
namespace  DravoTia.configuration;

public enum SyncModes
{
    pullSync,
    pushSync,
    thinAgentSync,
}
