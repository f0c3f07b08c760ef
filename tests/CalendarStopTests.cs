public class CalendarStopTests
{
    [Theory]
    [InlineData("ManicTime/GoogleCalendar", "TypeInitializationException")]
    [InlineData("ManicTime/OutlookCalendar", "ArgumentNullException")]
    public void GoogleAndOutlookReportWhereTheyStopAndTheNextCommandIsAnswered(string sourceType, string stop)
    {
        var host = Loaded.Shared;
        var timeline = Loaded.WriteFile("{}");

        Assert.StartsWith("error: " + stop, host.Run($"activities {sourceType} {timeline} 2026-12-14 2026-12-14"));
        Assert.StartsWith("error: " + stop, host.Run($"dayview {sourceType} {timeline} 2026-12-14T00:00 2026-12-15T00:00"));
        Assert.Equal("none", host.Run("status nothing.exe 1"));
    }
}
