/*
 * Checks the AutoCAD, Inventor and Bluebeam Revu document retrievers through the shared host,
 * reading what it logs to see how far each one got before answering.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

public class DocumentTests
{
    [Fact]
    public void AutoCadAndInventorAskForTheRunningProgramAndAnswerNoneWhereNoneRuns()
    {
        var host = Loaded.Shared;
        var answers = new List<string>();

        // "ACAD" and "inventor" each lead to a logged GetActiveObject call for the program. With
        // neither program running, both answer "none".
        var log = Loaded.Log(() => answers.AddRange([host.Run("document ACAD 42 Drawing1.dwg"), host.Run("document inventor 43 Part1.ipt")]));

        Assert.Equal(["none", "none"], answers);
        Assert.Contains("GetActiveObject(AutoCAD.Application)", log);
        Assert.Contains("GetActiveObject(Inventor.Application)", log);
    }

    [Fact]
    public void OtherProcessesAreNeverAsked()
    {
        // "acad.exe" is not taken for AutoCAD, so no GetActiveObject call is logged.
        var log = Loaded.Log(() => Assert.Equal("none", Loaded.Shared.Run("document acad.exe 42 Drawing1.dwg")));

        Assert.DoesNotContain("GetActiveObject", log);
    }

    [Fact]
    public void BluebeamRevuStopsAtItsHiddenTitlePatterns()
    {
        var host = Loaded.Shared;
        DocumentInfo document = null;

        // With a product version, Revu gets as far as a StringTable, which shows in the log, and
        // still gives no document.
        var log = Loaded.Log(() => document = host.GetDocument(new ApplicationInfo { ProcessName = "revu", ProcessId = 44, WindowTitle = "plan.pdf", ProductMajorPart = 21 }));

        Assert.Null(document);
        Assert.Contains("StringTable", log);
        // Without a product version the window is not looked at.
        Assert.Empty(Loaded.Log(() => host.GetDocument(new ApplicationInfo { ProcessName = "Revu", ProcessId = 44, WindowTitle = "plan.pdf" })));
    }
}
