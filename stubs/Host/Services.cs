// Stand-in for the host's services that the calendar plug-ins call: password protection, the
// timeline store's message client and the JSON settings.
using System;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    /// <summary>Protects the passwords that timelines keep.</summary>
    public interface IPE
    {
        string Decrypt(string protectedText);
    }

    /// <summary>Keeps passwords as they are given.</summary>
    public class PlainPasswordProtection : IPE
    {
        public string Decrypt(string protectedText) => protectedText;
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    public class SavedTimeline
    {
        public long Timestamp { get; set; }
    }

    /// <summary>Saves timelines to the host's store; here it only stamps them.</summary>
    public class TimelinesMessageClient
    {
        public Task<SavedTimeline> SaveTimeline(Timeline timeline, CancellationToken cancellationToken) =>
            Task.FromResult(new SavedTimeline { Timestamp = DateTime.UtcNow.Ticks });
    }
}

namespace Finkit.ManicTime.Shared.Json
{
    public static class JsonSettings
    {
        public static Newtonsoft.Json.JsonSerializerSettings Default { get; } = new();
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class DateTimeOffsetExtensions
    {
        public static string FormatIso8601(this DateTimeOffset time) => time.ToString("o");
    }
}
