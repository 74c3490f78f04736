/*
 * Raises Changed when one file at a fixed path is created, changed, deleted or renamed, or when
 * its containing directory is renamed to or from that location. Both FileSystemWatcher instances
 * watch the folder one level above the file's directory, with subdirectories included, so renames
 * of that directory are seen too. Start first calls Stop, so calling it again replaces the
 * watchers, and one lock guards both watcher fields.
 */
using System;
using System.IO;
using Finkit.ManicTime.Shared.Logging;

namespace Plugins.CustomTitle;
/// <summary>
/// Quasi-watcher around the custom-title rules file
/// </summary>
public class CustomTitleFileWatcher
{
    /// <summary>
    /// Monitor locks are reentrant, so Start can call Stop while already holding this lock.
    /// </summary>
    private readonly object _syncRoot = new();
    private FileSystemWatcher _fileWatcher;
    private FileSystemWatcher _directoryWatcher;
    private readonly string _path;
    private readonly string _fileName;
    private readonly string _directoryPath;
    private readonly string _parentDirectoryPath;
    /// <summary>
    /// Initializes a new instance of the <see cref="CustomTitleFileWatcher"/> class.
    /// </summary>
    /// <param name="path">Path of file to monitor.</param>
    public CustomTitleFileWatcher(string path)
    {
        _path = path;
        _fileName = Path.GetFileName(path);
        _directoryPath = Path.GetDirectoryName(path);
        // For a path such as X\Y\rules.txt, _directoryPath is X\Y and _parentDirectoryPath is X,
        // the folder both watchers observe.
        _parentDirectoryPath = Path.GetDirectoryName(_directoryPath);
    }

    /// <summary>
    /// Starts watching.
    /// </summary>
    public void Start()
    {
        lock (_syncRoot)
        {
            try
            {
                Stop();
                _fileWatcher = new FileSystemWatcher(_parentDirectoryPath, _fileName);
                _fileWatcher.Created += OnChanged;
                _fileWatcher.Changed += OnChanged;
                // Renamed binds to the RenamedEventArgs overload below because its parameter type
                // matches the delegate exactly; Created, Changed and Deleted bind to the
                // FileSystemEventArgs overload.
                _fileWatcher.Renamed += OnChanged;
                _fileWatcher.Deleted += OnChanged;
                _fileWatcher.IncludeSubdirectories = true;
                _fileWatcher.EnableRaisingEvents = true;

                // With no filter, renames of any entry under the parent folder, including the
                // file's own directory, reach the rename check.
                _directoryWatcher = new FileSystemWatcher(_parentDirectoryPath);
                _directoryWatcher.Renamed += OnChanged;
                _directoryWatcher.IncludeSubdirectories = true;
                _directoryWatcher.EnableRaisingEvents = true;
            }
            catch (Exception x)
            {
                ApplicationLog.WriteError(x);
            }
        }
    }
    /// <summary>
    /// Stops watching.
    /// </summary>
    public void Stop()
    {
        lock (_syncRoot)
        {
            if (_fileWatcher != null)
            {
                _fileWatcher.EnableRaisingEvents = false;
                _fileWatcher.Dispose();
                _fileWatcher.Created -= OnChanged;
                _fileWatcher.Changed -= OnChanged;
                _fileWatcher.Renamed -= OnChanged;
                _fileWatcher.Deleted -= OnChanged;
                _fileWatcher = null;
            }

            if (_directoryWatcher != null)
            {
                _directoryWatcher.EnableRaisingEvents = false;
                _directoryWatcher.Renamed -= OnChanged;
                _directoryWatcher.Dispose();
                _directoryWatcher = null;
            }
        }
    }

    /// <summary>
    /// Occurs when changed.
    /// </summary>
    public event EventHandler Changed = delegate { };
    /// <summary>
    /// Raises the change notification when the monitored file itself changed while watching.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">Event.</param>
    private void OnChanged(object sender, FileSystemEventArgs e)
    {
        lock (_syncRoot)
        {
            // A null watcher means Stop has run, so events that arrive after stopping raise
            // nothing.
            if (_fileWatcher == null)
            {
                return;
            }
        }
        // Raised outside the lock, as a handler may wait for a lock whose holder is stopping this watcher.
        if (string.Compare(e.FullPath, _path, StringComparison.OrdinalIgnoreCase) == 0)
        {
            OnChanged();
        }
    }
    /// <summary>
    /// Checks whether file directory likely was renamed.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">Event.</param>
    /// <remarks>
    /// This is a workaround for a known issue.
    /// <see href="http://stackoverflow.com/q/2015256/829067"/>
    /// </remarks>
    private void OnChanged(object sender, RenamedEventArgs e)
    {
        // Because && binds tighter than ||, there are three cases: the directory was renamed away
        // and the file exists under the new name; something was renamed to the directory's path
        // and the file exists there; or the file itself was renamed away.
        if (string.Compare(e.OldFullPath, _directoryPath, StringComparison.OrdinalIgnoreCase) == 0 &&
            File.Exists(Path.Combine(e.FullPath, _fileName)) ||
            (string.Compare(e.FullPath, _directoryPath, StringComparison.OrdinalIgnoreCase) == 0 &&
             File.Exists(Path.Combine(e.FullPath, _fileName))) ||
             string.Compare(e.OldFullPath, _path, StringComparison.OrdinalIgnoreCase) == 0)
        {
            OnChanged();
        }
    }

    /// <summary>
    /// Changed starts with an empty delegate, so it is never null and needs no check before it is
    /// invoked.
    /// </summary>
    private void OnChanged() => Changed(this, EventArgs.Empty);
}
