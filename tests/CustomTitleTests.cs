/*
 * Drives the custom title plug-in through the host's command line. On load, its rules file is
 * created in the data folder's Plugins folder, or moved there from the older "Custom Titles"
 * folder. Tab-separated rule lines turn a matching window title of a named process into a
 * document. Rewriting the file changes later answers, and a setting swaps the name for a full path
 * taken from the process's jump list.
 */
using System.Text;
using Finkit.ManicTime.Client.Hosting;
using OpenMcdf;
using Plugins.CustomTitle;

public class CustomTitleTests
{
    /// <summary>
    /// WithRules appends to this file after loading, so the load must have created the Plugins
    /// folder; otherwise AppendAllLines would throw.
    /// </summary>
    private static string RulesFile(string dataDir) => Path.Combine(dataDir, "Plugins", "CustomTitleApplications.txt");

    /// <summary>
    /// The old folder is created here so a rules file can be put there before the host loads.
    /// </summary>
    private static string OldRulesFile(string dataDir) => Path.Combine(Directory.CreateDirectory(Path.Combine(dataDir, "Custom Titles")).FullName, "CustomTitleApplications.txt");

    private static PluginHost WithRules(params string[] rules)
    {
        var dataDir = Loaded.NewFolder();
        var host = Loaded.Load(dataDir);
        File.AppendAllLines(RulesFile(dataDir), rules);
        return host;
    }

    [Fact]
    public void TheRulesFileIsCreatedOrMovedIntoPlace()
    {
        var created = Loaded.NewFolder();
        Loaded.Load(created);
        var defaultContent = File.ReadAllText(RulesFile(created));
        Assert.NotEmpty(defaultContent);
        // Every non-empty line of the default content starts with "#", so a fresh file holds no
        // active rule.
        Assert.All(defaultContent.Split('\n', StringSplitOptions.RemoveEmptyEntries), line => Assert.StartsWith("#", line));

        var migrated = Loaded.NewFolder();
        File.WriteAllText(OldRulesFile(migrated), "notepad\t^(.+) - Notepad$");
        Loaded.Load(migrated);
        Assert.Equal("notepad\t^(.+) - Notepad$", File.ReadAllText(RulesFile(migrated)));
        // Custom content from the old place is moved, not copied.
        Assert.False(File.Exists(OldRulesFile(migrated)));

        var unchanged = Loaded.NewFolder();
        // Old content that equals the default content is still moved into place, and the old file
        // is removed.
        File.WriteAllText(OldRulesFile(unchanged), defaultContent);
        Loaded.Load(unchanged);
        Assert.Equal(defaultContent, File.ReadAllText(RulesFile(unchanged)));
        Assert.False(File.Exists(OldRulesFile(unchanged)));
    }

    [Fact]
    public void ARuleGivesTheDocumentOfAMatchingTitle()
    {
        var host = WithRules("notepad\t^(.+) - Notepad$");

        // For "report.txt - Notepad", capture 1 is "report.txt", and it becomes both group and
        // name; type is Generic and title empty.
        Assert.Equal("group: report.txt, name: report.txt, type: Generic, title: ", host.Run("document notepad 7 report.txt - Notepad"));
        // A title that does not match gives no document, and so does a matching title under
        // another process name.
        Assert.Equal("none", host.Run("document notepad 8 Untitled"));
        Assert.Equal("none", host.Run("document wordpad 9 report.txt - Notepad"));
    }

    [Fact]
    public void TheColumnsGivePatternsAndReplacements()
    {
        // Columns as these asserts use them: process, title pattern, name pattern, then the name
        // replacement in the seventh and the group replacement in the eighth.
        var host = WithRules(
            "word\t^(.+) - Word$\t^(.+) - Word$\t\t\t\tC:\\docs\\$1\tProject $1",
            "excel\t^(x*)(.*) - Excel$\t(\\d+)",
            "paint\t^Paint$",
            "mail\t^Inbox$\t\t\t\t\t\tMail",
            "mail\t^(.+) - Mail$");

        // Both replacements use capture 1, giving name C:\docs\report.docx and group Project
        // report.docx.
        Assert.Equal("group: Project report.docx, name: C:\\docs\\report.docx, type: Generic, title: ", host.Run("document word 1 report.docx - Word"));
        // Capture 1 of (x*) is empty here, yet the group is "Budget 2026"; the third column's
        // (\d+) gives the name "2026".
        Assert.Equal("group: Budget 2026, name: 2026, type: Generic, title: ", host.Run("document excel 2 Budget 2026 - Excel"));
        // A pattern without a capture group gives no document.
        Assert.Equal("none", host.Run("document paint 3 Paint"));
        // With only the group column set, the name is the same "Mail". The second mail rule
        // answers for titles the first one does not match.
        Assert.Equal("group: Mail, name: Mail, type: Generic, title: ", host.Run("document mail 4 Inbox"));
        Assert.Equal("group: Drafts, name: Drafts, type: Generic, title: ", host.Run("document mail 5 Drafts - Mail"));
    }

    [Fact]
    public void AChangedRulesFileIsReadAgainWhileAWindowKeepsItsDocument()
    {
        var host = WithRules("notepad\t^(.+) - Notepad$");
        Assert.Equal("group: a.txt, name: a.txt, type: Generic, title: ", host.Run("document notepad 7 a.txt - Notepad"));

        // Rewrites the rules file with a group replacement that prefixes "new ".
        File.WriteAllText(Path.Combine(Path.GetDirectoryName(RulesFile(host.Settings.GetSnapshot().DataDir())), "CustomTitleApplications.txt"),
            "notepad\t^(.+) - Notepad$\t\t\t\t\t\tnew $1");
        var processId = 100;
        // Each poll uses a new process id, so every query is a fresh window; polling stops once
        // the rewritten rule is in use.
        Assert.StartsWith("group: new b.txt", Loaded.Eventually(() => host.Run($"document notepad {processId++} b.txt - Notepad"), a => a.StartsWith("group: new")));

        // Asking again for the last polled window and for window 7 both give answers built from
        // the new rule.
        Assert.StartsWith("group: new b.txt", host.Run($"document notepad {processId - 1} b.txt - Notepad"));
        Assert.StartsWith("group: new a.txt", host.Run("document notepad 7 a.txt - Notepad"));
    }

    [Fact]
    public void WithTheSettingOnTheNameIsTheFullPathFromTheJumpList()
    {
        var appData = Loaded.NewFolder();
        // On Unix, .NET resolves the ApplicationData folder from XDG_CONFIG_HOME, so this points
        // it at the new folder where the jump list is written.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        WriteJumpList(Path.Combine(appData, "Microsoft", "Windows", "Recent", "AutomaticDestinations", "notepad.automaticDestinations-ms"),
            (@"C:\Users\ann\Old\report.txt", new DateTime(2025, 1, 1)), (@"C:\Users\ann\Documents\report.txt", new DateTime(2026, 1, 1)), (@"C:\Users\ann\other.txt", new DateTime(2026, 6, 1)));
        var host = WithRules("notepad\t^(.+) - Notepad$");

        // Each query below uses a new process id, so every answer is worked out again under the
        // current setting.
        Assert.Equal("group: report.txt, name: report.txt, type: Generic, title: ", host.Run("document notepad 7 report.txt - Notepad"));
        host.Run($"set {CustomTitlePluginSettings.CustomPluginSetting} true");
        // With the setting on, the name becomes the full path, while the group stays the file
        // name.
        Assert.Equal(@"group: report.txt, name: C:\Users\ann\Documents\report.txt, type: Generic, title: ", host.Run("document notepad 8 report.txt - Notepad"));
        host.Run($"set {CustomTitlePluginSettings.CustomPluginSetting} false");
        Assert.Equal("group: report.txt, name: report.txt, type: Generic, title: ", host.Run("document notepad 9 report.txt - Notepad"));
    }

    /// <summary>An .automaticDestinations-ms file whose DestList stream lists the paths (version 4 entries).</summary>
    private static void WriteJumpList(string file, params (string Path, DateTime LastModified)[] entries)
    {
        // Layout read by AutomaticDestination: version, entry count and 24 header bytes; then, per
        // entry, 96 bytes, a FILETIME, 20 bytes, the path length in UTF-16 characters, the path,
        // and 4 trailing bytes.
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        using var destList = new MemoryStream();
        using var writer = new BinaryWriter(destList);
        writer.Write(4);
        writer.Write(entries.Length);
        writer.Write(new byte[24]);
        foreach (var (path, lastModified) in entries)
        {
            writer.Write(new byte[96]);
            writer.Write(lastModified.ToFileTimeUtc());
            writer.Write(new byte[20]);
            writer.Write((ushort)path.Length);
            writer.Write(Encoding.Unicode.GetBytes(path));
            // Writing the int 0 gives the 4 trailing bytes that version 4 entries carry after the
            // path.
            writer.Write(0);
        }
        // The DestList bytes go into a stream of that name inside a compound file, where the
        // reader looks for them.
        using var root = RootStorage.Create(file);
        using var stream = root.CreateStream("DestList");
        stream.Write(destList.ToArray());
    }
}
