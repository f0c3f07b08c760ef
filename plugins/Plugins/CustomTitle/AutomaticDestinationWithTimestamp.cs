/*
 * Pairs an automatic jump list destination with a timestamp in one immutable value.
 */
using JumpList.Automatic;

namespace Plugins.CustomTitle;

public class AutomaticDestinationWithTimestamp(
    AutomaticDestination automaticDestination,
    DateTime timestamp)
{
    public AutomaticDestination AutomaticDestination { get; } = automaticDestination;

    public DateTime Timestamp { get; } = timestamp;
}
