/*
 * Reads calendar items from Outlook through late-bound COM calls made by reflection and turns them
 * into timeline activities with groups, and separately lists the calendar folders a user can pick.
 * GetEvents attaches to a running Outlook or starts one, builds one group per Outlook category,
 * and then handles each requested calendar in turn. For each calendar it restricts items to the
 * from–to window, walks them with GetFirst/GetNext and builds an Activity for each item that
 * passes a second check. Each activity is grouped by its first category or by its organizer.
 * GetAllCalendarFolders walks the folder tree through its recursive private overload. COM objects
 * are released with Marshal.ReleaseComObject as they stop being needed, and the application object
 * is released in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static class OutlookCalendarImporter
    {
        /// <summary>
        /// Returns activities clipped to the from–to window, while all-day events span the whole
        /// window and are marked inactive. getNewGroup and getNewActivity are factories, so the
        /// caller supplies the concrete instances. dayStartShift only affects which all-day events
        /// are accepted.
        /// </summary>
        public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            // Declared outside the try so that the finally block can release it even when a later
            // COM call throws. It stays null if no instance was obtained.
            object outlookApplication = null;
            try
            {
                try
                {
                    try
                    {
                        outlookApplication = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                    catch (FileNotFoundException e)
                    {
                        // Only a FileNotFoundException whose message contains this code is
                        // handled: it is logged and the lookup is tried once more. Any other
                        // exception is rethrown. A COMException from the retry reaches the outer
                        // handler, which then creates a new instance.
                        if (!e.Message.Contains("0x80040154"))
                            throw;
                        ApplicationLog.WriteError(e);
                        outlookApplication = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                }
                catch (COMException e)
                {
                    ApplicationLog.WriteError(e);
                    // No running instance could be obtained, so a new one is created from its
                    // ProgID. A failure here propagates to the caller, and the finally block finds
                    // nothing to release.
                    outlookApplication = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                }
                var session = Invoke(outlookApplication, StringTable.Text(34614), System.Reflection.BindingFlags.GetProperty);
                var activities = new List<Activity>();
                var outlookGroups = new OutlookGroups();
                // This MAPI namespace supplies both the category list and the default calendar
                // folder.
                var @namespace = Invoke(outlookApplication, "GetNamespace", System.Reflection.BindingFlags.InvokeMethod, "MAPI");

                try
                {
                    // Category groups are built once and shared by all calendars. If reading them
                    // throws a COMException, the error is swallowed and only the per-calendar
                    // default groups exist, so category mode falls back to each calendar's main
                    // group.
                    var outlookCategories = (IEnumerable)Invoke(@namespace, "Categories", System.Reflection.BindingFlags.GetProperty);
                    foreach (var category in outlookCategories)
                    {
                        var outlookGroup = getNewGroup();
                        outlookGroup.DisplayName = Invoke(category, "Name", System.Reflection.BindingFlags.GetProperty, null).ToString();
                        outlookGroup.DisplayKey = outlookGroup.DisplayName;
                        // MapOutlookColorToColor turns this index into an RGB value. An index
                        // outside 0–25 throws ArgumentOutOfRangeException, which is not a
                        // COMException and so escapes the surrounding try.
                        var color = (int)Invoke(category, "CategoryColor", System.Reflection.BindingFlags.GetProperty, null);
                        outlookGroup.Color = OutlookGroups.MapOutlookColorToColor(color);
                        outlookGroup.SourceId = outlookGroup.DisplayName;
                        outlookGroups.Add(outlookGroup);
                    }
                    Marshal.ReleaseComObject(outlookCategories);
                }
                catch (COMException)
                {
                }

                // Pre-filters to items that start before `to` and end after `from`, and both
                // bounds use the same string-table date format. An item that only touches the
                // window is excluded: with from at 9:00, an item from 8:00 to 9:00 fails because
                // 9:00 > 9:00 is false.
                var restriction = "[Class]=" + 26 + " AND [Start] < '" + to.ToString(StringTable.Text(33872)) + "' AND [End] > '" + from.ToString(StringTable.Text(33872)) + "'";

                foreach (var outlookCalendar in outlookCalendars)
                {
                    object folder;
                    // A null id selects the default calendar folder instead of a specific folder
                    // found by entry id.
                    if (outlookCalendar.OutlookCalendarId == null)
                        // 9 defines olCalendar folder
                        folder = Invoke(@namespace, StringTable.Text(33860), System.Reflection.BindingFlags.InvokeMethod, 9);
                    else
                        folder = Invoke(session, "GetFolderFromID", System.Reflection.BindingFlags.InvokeMethod, outlookCalendar.OutlookCalendarId);
                    var outlookItems = Invoke(folder, "Items", System.Reflection.BindingFlags.InvokeMethod, null);

                    // Each calendar gets its own main group, and SetDefaultGroup swaps it in as
                    // the fallback. As a result, uncategorized items in category mode land in the
                    // group of the calendar currently being read.
                    var mainGroup = getNewGroup();
                    mainGroup.DisplayName = outlookCalendar.Name;
                    mainGroup.DisplayKey = mainGroup.DisplayName;
                    mainGroup.Color = outlookCalendar.Color;
                    mainGroup.SourceId = outlookCalendar.OutlookCalendarId;
                    outlookGroups.SetDefaultGroup(mainGroup);

                    // The collection is sorted ascending by start, and the property is set, before
                    // Restrict is called. GetFirst/GetNext then walk the restricted collection,
                    // not the full item list.
                    Invoke(outlookItems, "Sort", System.Reflection.BindingFlags.InvokeMethod, "[Start]", false);
                    Invoke(outlookItems, StringTable.Text(33806), System.Reflection.BindingFlags.SetProperty, true);
                    var restrictedItems = Invoke(outlookItems, "Restrict", System.Reflection.BindingFlags.InvokeMethod, restriction);
                    var item = Invoke(restrictedItems, "GetFirst", System.Reflection.BindingFlags.InvokeMethod, null);
                    // Organizer groups are keyed by the lower-cased organizer name and rebuilt for
                    // each calendar. The same organizer in two calendars therefore gets two
                    // separate group instances.
                    var outlookGroupsDictionary = new Dictionary<string, Group>();
                    while (item != null)
                    {
                        var start = (DateTime)Invoke(item, "Start", System.Reflection.BindingFlags.GetProperty, null);
                        var end = (DateTime)Invoke(item, "End", System.Reflection.BindingFlags.GetProperty, null);
                        var isAllDayEvent = (bool)Invoke(item, "AllDayEvent", System.Reflection.BindingFlags.GetProperty, null);

                        // The window is checked again here with inclusive bounds, and a timed item
                        // must also have positive length, so zero-length items are dropped. An
                        // all-day item passes when its start, converted with
                        // FromUnshiftedDateTime, is not later than `from` converted with
                        // AsStartDate(dayStartShift).
                        if ((!isAllDayEvent && start <= to && end >= from && start < end) ||
                               (isAllDayEvent && start.FromUnshiftedDateTime() <= from.AsStartDate(dayStartShift)))
                        {
                            var organizer = Invoke(item, "Organizer", System.Reflection.BindingFlags.GetProperty, null).ToString();
                            var descriptionHeader = Invoke(item, StringTable.Text(34243), System.Reflection.BindingFlags.GetProperty, null).ToString();
                            var subject = Invoke(item, "Subject", System.Reflection.BindingFlags.GetProperty, null).ToString();
                            var sourceId = Invoke(item, StringTable.Text(34089), System.Reflection.BindingFlags.GetProperty, null).ToString();
                            var body = Invoke(item, "Body", System.Reflection.BindingFlags.GetProperty, null).ToString();
                            var activity = getNewActivity();
                            activity.SourceId = sourceId;
                            // The display name is the organizer, followed by ": subject " when a
                            // subject exists. For example, organizer "Org" and subject "Sync" give
                            // "Org: Sync ", while an empty subject gives just "Org".
                            activity.DisplayName = $"{(organizer)}{(string.IsNullOrEmpty(subject) ? "" : ": " + subject + " ")}";
                            var categories = Invoke(item, "Categories", System.Reflection.BindingFlags.GetProperty, null).ToString();

                            // Category mode matches the first entry of the item's
                            // semicolon-separated category list. Otherwise the group comes from
                            // the organizer.
                            if (useCategories)
                            {
                                activity.Group = outlookGroups.GetGroup(categories);
                            }
                            else
                            {
                                var key = organizer;
                                // The lookup ignores case through ToLower, but the stored group
                                // keeps the casing of the first organizer string seen. For
                                // example, "ORG" and "org" share the group named after whichever
                                // came first.
                                if (!outlookGroupsDictionary.ContainsKey(key.ToLower()))
                                {
                                    var newGroup = getNewGroup();
                                    newGroup.DisplayName = key;
                                    newGroup.DisplayKey = newGroup.DisplayName;
                                    newGroup.Color = RandomColorGenerator.GetRandomColor(key);
                                    newGroup.SourceId = key;
                                    outlookGroupsDictionary.Add(key.ToLower(), newGroup);
                                }
                                activity.Group = outlookGroupsDictionary[key.ToLower()];
                            }

                            // Combines header and body into one text. Both empty gives "". Only a
                            // body gives the body alone. Only a header gives the prefix plus the
                            // header. Both give the prefix, the header, a newline and then the
                            // body.
                            var description = string.IsNullOrEmpty(descriptionHeader) && string.IsNullOrEmpty(body)
                                ? ""
                                : string.IsNullOrEmpty(descriptionHeader)
                                    ? body
                                    : string.IsNullOrEmpty(body)
                                        ? StringTable.Text(34204) + descriptionHeader
                                        : $"{StringTable.Text(34204)}{descriptionHeader}{Environment.NewLine}{body}";
                            activity.TooltipDescription = description;
                            var details = description;
                            // The same combined text feeds both the details and the tooltip
                            // descriptions through the plugin formatting helpers.
                            activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(details);
                            activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(details);
                            if (isAllDayEvent)
                            {
                                activity.StartTime = from;
                                activity.EndTime = to;
                                activity.IsActive = false;
                            }
                            else
                            {
                                // Timed events are clipped to the window. For example, a window of
                                // 9:00–17:00 and an item from 8:00 to 10:00 give an activity from
                                // 9:00 to 10:00.
                                activity.StartTime = from > start ? from : start;
                                activity.EndTime = to < end ? to : end;
                            }
                            activities.Add(activity);
                        }

                        // Every visited item is released, whether or not it produced an activity,
                        // before the next one is fetched. GetNext returns null after the last
                        // item, which ends the loop.
                        Marshal.ReleaseComObject(item);
                        item = Invoke(restrictedItems, "GetNext", System.Reflection.BindingFlags.InvokeMethod, null);
                    }

                    Marshal.ReleaseComObject(outlookItems);
                    Marshal.ReleaseComObject(folder);
                }

                Marshal.ReleaseComObject(@namespace);
                Marshal.ReleaseComObject(session);

                return activities.ToArray();
            }
            finally
            {
                // This is null when neither attaching nor creating succeeded.
                if (outlookApplication != null)
                    Marshal.ReleaseComObject(outlookApplication);
            }
        }

        /// <summary>
        /// Creates a new application object directly instead of trying to attach first. It returns
        /// the calendar folders with backslash-joined names and entry ids, and GetEvents later
        /// opens those ids through GetFolderFromID.
        /// </summary>
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            object outlookApplication = null;
            try
            {
                outlookApplication = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                var session = Invoke(outlookApplication, StringTable.Text(33315), System.Reflection.BindingFlags.GetProperty);
                var folders = Invoke(session, "Folders", System.Reflection.BindingFlags.GetProperty);

                // Recursively go through the folders
                List<OutlookCalendarFolder> calendarFolders = new();
                // The walk starts at the top-level folders with an empty path and level 0.
                GetAllCalendarFolders(calendarFolders, "", folders, 0);

                Marshal.ReleaseComObject(session);
                Marshal.ReleaseComObject(folders);

                return calendarFolders;
            }
            finally
            {
                if (outlookApplication != null)
                    Marshal.ReleaseComObject(outlookApplication);
            }
        }

        /// <summary>
        /// Adds every appointment folder in this collection to the list. It recurses into
        /// appointment folders at any depth, but into other folders only at levels 0 and 1. A
        /// calendar nested under a non-calendar folder at level 2 or deeper is therefore never
        /// listed.
        /// </summary>
        private static void GetAllCalendarFolders(List<OutlookCalendarFolder> calendarFolders, string foldersPath, object folders, int level)
        {
            var folder = Invoke(folders, "GetFirst", System.Reflection.BindingFlags.InvokeMethod, null);
            while (folder != null)
            {
                // An error on one folder is logged and skipped. The finally block still releases
                // that folder and fetches the next one, so the walk continues.
                try
                {
                    var folderType = Invoke(folder, "DefaultItemType", System.Reflection.BindingFlags.GetProperty);
                    var folderName = Invoke(folder, "Name", System.Reflection.BindingFlags.GetProperty);

                    // 1 represents olAppointment
                    if ((int)folderType == 1)
                    {
                        var entryId = Invoke(folder, "EntryID", System.Reflection.BindingFlags.GetProperty);
                        // The name is the parent path joined to the folder name with a backslash.
                        // For example, the path "Store" and the folder "Team" give "Store\Team",
                        // and a top-level folder gets its bare name.
                        calendarFolders.Add(new OutlookCalendarFolder()
                        {
                            Name = string.IsNullOrEmpty(foldersPath) ? folderName.ToString() : foldersPath + "\\" + folderName?.ToString(),
                            Id = entryId.ToString(),
                        });
                    }

                    var subFolders = Invoke(folder, "Folders", System.Reflection.BindingFlags.GetProperty);

                    if ((int)folderType == 1 || level <= 1)
                        GetAllCalendarFolders(calendarFolders, string.IsNullOrEmpty(foldersPath) ? folderName.ToString() : foldersPath + "\\" + folderName, subFolders, level + 1);

                    Marshal.ReleaseComObject(subFolders);
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                }
                finally
                {
                    Marshal.ReleaseComObject(folder);
                    folder = Invoke(folders, "GetNext", System.Reflection.BindingFlags.InvokeMethod, null);
                }
            }
        }

        #region Private methods

        /// <summary>
        /// Makes a late-bound call on the COM object's runtime type, where flag picks a property
        /// get, a property set or a method call. The values array holds the arguments, and passing
        /// null means no arguments. obj must be non-null.
        /// </summary>
        private static object Invoke(object obj, string name, System.Reflection.BindingFlags flag, params object[] values)
        {
            return obj.GetType().InvokeMember(name, flag, null, obj, values);
        }

        #endregion
    }
}
