/*
 * Pairs a jump-list automatic destination with a DateTime; both are set once in the constructor
 * and exposed only through get-only properties, so an instance never changes after construction.
 */
using JumpList.Automatic;
using System;

namespace Plugins.CustomTitle;
/// <summary>
/// <see cref="AutomaticDestination"/> extended with timestamp.
/// </summary>
public class AutomaticDestinationWithTimestamp
{
    /// <summary>
    /// Gets the automatic destination.
    /// </summary>
    public AutomaticDestination AutomaticDestination { get; }

    /// <summary>
    /// Gets the timestamp.
    /// </summary>
    public DateTime Timestamp { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="AutomaticDestinationWithTimestamp"/> class.
    /// </summary>
    /// <param name="automaticDestination">Automatic destination.</param>
    /// <param name="timestamp">Timestamp of destination.</param>
    public AutomaticDestinationWithTimestamp(AutomaticDestination automaticDestination, DateTime timestamp)
    {
        // Both values are stored exactly as passed, with no null check on the destination.
        AutomaticDestination = automaticDestination;
        Timestamp = timestamp;
    }
}
