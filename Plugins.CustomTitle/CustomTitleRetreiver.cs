/*
 * Resolves a document name and group for a tracked window by matching its process name and title
 * against regex rules read from a local and a common rules file. Rules are loaded lazily and kept
 * until the local file's watcher reports a change. GetDocument checks the recent-file cache first,
 * then tries each matching rule in order and returns the first one that yields a non-empty group.
 * When the jump list retriever is enabled, it can replace the name with a recent file path. All
 * rule, cache and watcher state is used under one lock.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle
{
  [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Disable, CallOrder = 11)]
  public partial class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
  {
    private readonly string _commonRulesDir;
    private readonly string _localRulesDir;
    private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;
    private readonly RecentFileCache _recentFileCache;
    /// <summary>
    /// Guards _rules, _recentFileCache and _fileWatcher, which GetDocument, HandleFileChanged and
    /// Dispose all touch.
    /// </summary>
    private readonly object _lockObject = new();
    private CustomTitleFileWatcher? _fileWatcher;

    private string? _localRulesFilePath;
    private string? _commonRulesFilePath;
    private TitleRule[]? _rules;

    private string LocalRulesFilePath
    {
      get
      {
        // The first read both fixes the path and starts the watcher; Initialize reads this
        // property again, but by then the field is set, so it does not recurse.
        if (_localRulesFilePath == null)
        {
          _localRulesFilePath = GetLocalRulesFilePath();
          Initialize();
        }
        return _localRulesFilePath;
      }
    }

    private string CommonRulesFilePath => _commonRulesFilePath ??= GetCommonRulesFilePath();
    /// <summary>
    /// Local rules come before common ones, so local rules are tried first. Setting _rules to null
    /// makes the next read reload both files.
    /// </summary>
    private TitleRule[]? Rules => _rules ??= LoadRules(LocalRulesFilePath).Union(LoadRules(CommonRulesFilePath)).ToArray();

    public string GetCommonRulesFilePath()
    {
      return Path.Combine(_commonRulesDir, CommonRulesFileName);
    }

    public string GetLocalRulesFilePath()
    {
      return Path.Combine(_localRulesDir, LocalRulesFileName);
    }

    public CustomTitleRetreiver(string commonRulesDir, string localRulesDir, JumpListRecentFileRetriever jumpListRecentFileRetriever)
    {
      _commonRulesDir = commonRulesDir;
      _localRulesDir = localRulesDir;
      _jumpListRecentFileRetriever = jumpListRecentFileRetriever;
      _recentFileCache = new RecentFileCache();
    }

    public DocumentInfo GetDocument(ApplicationInfo application)
    {
      lock (_lockObject)
      {
        if (Rules != null)
        {
          // A cached result is returned without touching the rules.
          var documentInfo = _recentFileCache.GetOrClearFromCache(application);
          if (documentInfo != null)
            return documentInfo;

          // The process name comparison ignores case, and rules keep their file order; the first
          // rule that yields a non-empty group wins.
          foreach (var rule in Rules.Where(r => string.Equals(application.ProcessName, r.ProcessName,
                     StringComparison.OrdinalIgnoreCase)))
          {
            string group = "";
            string name = "";

            if (rule.TitleReplacement != null)
            {
              // A replacement rule that matches nothing is skipped entirely, even if a later field
              // could match.
              if (!ProcessTitleReplacement(application.WindowTitle, rule.TitlePattern, rule.TitleReplacement, out group))
                continue;
            }
            else
            {
              var match = Regex.Match(application.WindowTitle, rule.TitlePattern);
              if (match.Success && match.Groups.Count >= 2)
              {
                group = match.Groups[1].ToString().Trim();

                // Takes the first non-empty capture. For "(x*)(\w+) - Editor" on "notes - Editor",
                // group 1 is empty, so group becomes "notes".
                for (var i = 1; i < match.Groups.Count; i++)
                {
                  group = match.Groups[i].ToString().Trim();
                  if (!string.IsNullOrEmpty(group))
                    break;
                }
              }
            }

            // With no document pattern, the document name is the group itself.
            if (rule.DocumentPattern == null)
              name = group;
            else if (rule.DocumentReplacement == null)
            {
              var match = Regex.Match(application.WindowTitle, rule.DocumentPattern);
              if (match.Success && match.Groups.Count >= 2)
              {
                name = match.Groups[1].ToString().Trim();
                for (var i = 1; i < match.Groups.Count; i++)
                {
                  name = match.Groups[i].ToString().Trim();
                  if (!string.IsNullOrEmpty(name))
                    break;
                }
              }
            }
            else
            {
              if (!ProcessTitleReplacement(application.WindowTitle, rule.DocumentPattern, rule.DocumentReplacement, out name))
                continue;
            }

            // An empty group, for example when the title pattern did not match, falls through to
            // the next rule.
            if (!string.IsNullOrEmpty(group))
            {
              DocumentInfo? result;
              if (_jumpListRecentFileRetriever.IsEnabled)
              {
                var (path, completed) = _jumpListRecentFileRetriever.GetRecentFilePathDocument(group,
                  application.ProcessId!.Value);

                result = new DocumentInfo
                {
                  DocumentGroupName = group,
                  DocumentName = path ?? name,
                  DocumentType = "file"
                };

                if (completed)
                {
                  // A completed lookup is cached if it found a path, or once
                  // CheckJumpListFileRetryExceeded(true) returns true. Otherwise it is left
                  // uncached, so the next call asks the jump list again.
                  if (path != null || _recentFileCache.CheckJumpListFileRetryExceeded(true))
                    _recentFileCache.Cache(application, result);
                }
              }
              else
              {
                result = new DocumentInfo
                  {DocumentGroupName = group, DocumentName = name, DocumentType = "file"};
                _recentFileCache.Cache(application, result);
              }

              return result;
            }
          }
        }

        // No rule produced a group, so the caller receives null.
        return null!;
      }
    }

    private bool ProcessTitleReplacement(string title, string pattern, string format, out string? result)
    {
      int count = 0;
      // Every match is replaced by format expanded through Match.Result, and text outside the
      // matches stays. For "a.txt - Notepad", "^(.*) - Notepad$" with "$1" gives "a.txt".
      result = Regex.Replace(title, pattern, match =>
      {
        count++;
        return match.Result(format);
      });
      return count > 0;
    }

    public void Dispose()
    {
      lock (_lockObject)
      {
        Cleanup();
      }
    }

    private void Initialize()
    {
      // Clean up old watchers and handlers
      Cleanup();

      // Any failure to create or start the watcher is only logged; rules still load, but edits to
      // the local file are not picked up.
      try
      {
        // Create watchers
        _fileWatcher = new CustomTitleFileWatcher(LocalRulesFilePath);
        // Add file watcher handler
        _fileWatcher.Changed += HandleFileChanged;

        // Start watching for changes
        _fileWatcher.Start();
      }
      catch (Exception e)
      {
        ApplicationLog.WriteError(e);
      }
    }

    private void Cleanup()
    {
      if (_fileWatcher != null)
      {
        _fileWatcher.Stop();

        // Remove file watcher handler
        _fileWatcher.Changed -= HandleFileChanged;
        _fileWatcher = null;
      }
    }

    private void HandleFileChanged(object? parent, EventArgs args)
    {
      lock (_lockObject)
      {
        // Reload rules
        _rules = null;
      }
    }

    /// <summary>
    /// Only the local file has a watcher, so edits to the common file are read only when a local
    /// change clears _rules.
    /// </summary>
    private static TitleRule[] LoadRules(string filePath)
    {
      try
      {
        var content = "";
        // A missing file leaves content empty, which yields no rules.
        IOHelper.PerformIOActionWithRetry(() =>
        {
          if (File.Exists(filePath))
            content = File.ReadAllText(filePath, Encoding.UTF8);
        });
        // A line must not start with CommentFlag and must have a splitter after its first
        // character, which guarantees values[1] exists.
        return content.Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries)
          .Where(line =>
            !line.StartsWith(CommentFlag) &&
            line.IndexOfAny(RuleSplitter) > 0
          ).Select(line =>
          {
            var values = line.Split(RuleSplitter);
            return new TitleRule
            {
              ProcessName = values[0].Trim(),
              TitlePattern = values[1].Trim(),
              DocumentPattern = GetRuleField(values, 2),
              TitleReplacement = GetRuleField(values, 3),
              DocumentReplacement = GetRuleField(values, 4),
            };
          }).ToArray();
      }
      catch (Exception e)
      {
        ApplicationLog.WriteError(e);
        // Any read or parse error gives that file no rules instead of failing the lookup.
        return new TitleRule[0];
      }
    }

    internal static string? GetRuleField(string[] values, int index)
    {
      // A missing trailing field or one of only whitespace becomes null, which GetDocument treats
      // as absent.
      var val = values.ElementAtOrDefault(index)?.Trim();
      return string.IsNullOrEmpty(val)
        ? null
        : val;
    }

    private class TitleRule
    {
      public string? ProcessName { get; set; }
      public string? TitlePattern { get; set; }
      public string? TitleReplacement { get; set; }
      public string? DocumentPattern { get; set; }
      public string? DocumentReplacement { get; set; }
    }
  }
}
