/*
 * Holds the groups used to place calendar items by category. The importer adds category groups,
 * swaps in one default group per calendar, and asks GetGroup to resolve an item's category string
 * to a group, falling back to the default. MapOutlookColorToColor converts category color indexes
 * into the RGB values those groups carry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookGroups : List<Group>
{
    /// <summary>
    /// The current default is also an element of the list itself, so GetGroup can match it by name
    /// as well.
    /// </summary>
    private Group _defaultGroup;

    public Group DefaultGroup => _defaultGroup;

    public void SetDefaultGroup(Group defaultGroup)
    {
        // Removes the previous default before adding the new one, so switching calendars does not
        // pile up their main groups. On the first call the field is null and nothing is removed.
        if (Contains(_defaultGroup))
            Remove(_defaultGroup);

        _defaultGroup = defaultGroup;
        Add(_defaultGroup);
    }

    /// <summary>
    /// Maps indexes 0 through 25 to fixed RGB triples, some of which repeat, such as 0 and 2 or 4
    /// and 5. Any other index throws.
    /// </summary>
    public static int MapOutlookColorToColor(int outlookColor)
    {
        switch (outlookColor)
        {
            case 0:
                return ColorHelper.RgbValuesToColor(101, 209, 194);
            case 1:
                return ColorHelper.RgbValuesToColor(255, 109, 117);
            case 2:
                return ColorHelper.RgbValuesToColor(101, 209, 194);
            case 3:
                return ColorHelper.RgbValuesToColor(255, 180, 140);
            case 4:
                return ColorHelper.RgbValuesToColor(255, 198, 127);
            case 5:
                return ColorHelper.RgbValuesToColor(255, 198, 127);
            case 6:
                return ColorHelper.RgbValuesToColor(101, 209, 243);
            case 7:
                return ColorHelper.RgbValuesToColor(119, 214, 194);
            case 8:
                return ColorHelper.RgbValuesToColor(165, 172, 255);
            case 9:
                return ColorHelper.RgbValuesToColor(255, 100, 200);
            case 10:
                return ColorHelper.RgbValuesToColor(194, 160, 255);
            case 11:
                return ColorHelper.RgbValuesToColor(194, 148, 233);
            case 12:
                return ColorHelper.RgbValuesToColor(200, 200, 255);
            case 13:
                return ColorHelper.RgbValuesToColor(40, 40, 40);
            case 14:
                return ColorHelper.RgbValuesToColor(41, 41, 41);
            case 15:
                return ColorHelper.RgbValuesToColor(42, 42, 42);
            case 16:
                return ColorHelper.RgbValuesToColor(92, 46, 48);
            case 17:
                return ColorHelper.RgbValuesToColor(106, 140, 110);
            case 18:
                return ColorHelper.RgbValuesToColor(101, 170, 194);
            case 19:
                return ColorHelper.RgbValuesToColor(95, 64, 29);
            case 20:
                return ColorHelper.RgbValuesToColor(98, 76, 40);
            case 21:
                return ColorHelper.RgbValuesToColor(101, 98, 96);
            case 22:
                return ColorHelper.RgbValuesToColor(154, 126, 105);
            case 23:
                return ColorHelper.RgbValuesToColor(170, 128, 98);
            case 24:
                return ColorHelper.RgbValuesToColor(132, 155, 144);
            case 25:
                return ColorHelper.RgbValuesToColor(165, 172, 127);
        }

        throw new ArgumentOutOfRangeException("Invalid outlook category color");
    }

    public Group GetGroup(string categories)
    {
        // Calling this before SetDefaultGroup throws.
        if (DefaultGroup == null)
            throw new Exception("Default group of mapper has to be set");

        if (string.IsNullOrEmpty(categories))
            return DefaultGroup;
        // Only the first category counts. For "A; B", the trimmed "A" is compared with DisplayName
        // exactly and case-sensitively, and when nothing matches the default group is returned.
        var firstCategory = categories.Split(';').First().Trim();
        var filteredGroup = this.FirstOrDefault(x => x.DisplayName == firstCategory);
        return filteredGroup ?? DefaultGroup;
    }
}
