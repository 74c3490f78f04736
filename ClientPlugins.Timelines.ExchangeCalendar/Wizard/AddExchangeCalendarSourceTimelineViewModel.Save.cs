/*
 * Saves the Exchange wizard's sign-in onto a timeline: the edited timeline, or a new one from the
 * factory, gets the title, interval, colour, token, expiry and token cache, and is then added to
 * or updated in the wizard state. Nothing is saved until an access token exists.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
	public partial class AddExchangeCalendarSourceTimelineViewModel
	{
		/// <summary>Creates or updates the edited timeline with the signed-in credentials; false while not signed in.</summary>
		private bool TrySaveTimeline()
		{
			if (_credentials.AccessToken == null) return false;

			var timeline = (ExchangeCalendarTimeline)State.EditedTimeline;
			if (timeline == null)
			{
				timeline = (ExchangeCalendarTimeline)_timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, "");
				timeline.SourceTypeName = ExchangeCalendarLoaderPluginConstants.SourceTypeName;
			}
			timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current["7x]QZj"] : Title;
			// int.Parse throws on text that is not a number; for example, "300" gives five
			// minutes.
			timeline.UpdateInterval = TimeSpan.FromSeconds(int.Parse(UpdateInterval));
			timeline.Color = GetTimelineColor();
			timeline.AccessToken = _credentials.AccessToken;
			timeline.ValidUntilUtc = _credentials.ValidUntil.FormatIso8601();
			// The byte cache is stored one int per byte, so {0x0A, 0xFF} becomes {10, 255}; a null
			// cache stays null.
			timeline.SerializedTokenCache = _credentials.SerializedTokenCache?.Select(b => (int)b).ToArray();
			timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;

			if (State.EditedTimeline == null)
				State.AddTimeline(timeline);
			else
				State.UpdateTimeline(timeline);
			return true;
		}
	}
}
