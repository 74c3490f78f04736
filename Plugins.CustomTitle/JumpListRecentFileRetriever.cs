using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Finkit.ManicTime.Shared.Logging;
using JumpList.Automatic;

namespace Plugins.CustomTitle
{
  /// <summary>
  /// Finds a file's full path in the user's automatic-destination jump lists, newest first.
  /// </summary>
  public class JumpListRecentFileRetriever
  {
    private readonly Dictionary<string, AutomaticDestinationWithTimestamp> _destinations = new();

    public bool IsEnabled { get; private set; }

    public void SetIsEnabled(bool isEnabled)
    {
      IsEnabled = isEnabled;
    }

    /// <summary>
    /// The path of a jump list entry named <paramref name="fileName"/>, or null; completed is false
    /// when a jump list file could not be read yet, so that the caller asks again.
    /// </summary>
    public (string? path, bool completed) GetRecentFilePathDocument(string fileName, int processId)
    {
      var directory = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Microsoft", "Windows", "Recent", "AutomaticDestinations"));
      if (!directory.Exists)
        return (null, true);

      var completed = true;
      foreach (var file in directory.GetFiles("*.automaticDestinations-ms").OrderByDescending(f => f.LastWriteTimeUtc))
      {
        if (!_destinations.TryGetValue(file.FullName, out var destination) || destination.Timestamp != file.LastWriteTimeUtc)
        {
          try
          {
            destination = new AutomaticDestinationWithTimestamp(
              new AutomaticDestination(File.ReadAllBytes(file.FullName), file.FullName), file.LastWriteTimeUtc);
            _destinations[file.FullName] = destination;
          }
          catch (IOException)
          {
            completed = false;
            continue;
          }
          catch (Exception e)
          {
            ApplicationLog.WriteError(e);
            continue;
          }
        }

        var entry = destination.AutomaticDestination.DestListEntries.FirstOrDefault(e =>
          string.Equals(Path.GetFileName(e.Path.Replace('\\', Path.DirectorySeparatorChar)), fileName, StringComparison.OrdinalIgnoreCase));
        if (entry != null)
          return (entry.Path, true);
      }

      return (null, completed);
    }
  }
}
