using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle;

/// <summary>
/// Keeps the last document found for a window (process id and title) until another window is
/// asked for.
/// </summary>
public class RecentFileCache
{
    private const int MaxJumpListFileRetryCount = 3;

    private int? processId;

    private string windowTitle;

    private DocumentInfo document;

    private int jumpListFileRetryCount;

    public DocumentInfo GetOrClearFromCache(ApplicationInfo application)
    {
        if (IsCachedWindow(application))
            return document;

        SetWindow(application);
        return null;
    }

    public void Cache(ApplicationInfo application, DocumentInfo document)
    {
        if (!IsCachedWindow(application))
            SetWindow(application);

        this.document = document;
    }

    public bool CheckJumpListFileRetryExceeded(bool countAttempt)
    {
        if (countAttempt)
            jumpListFileRetryCount++;

        return jumpListFileRetryCount >= MaxJumpListFileRetryCount;
    }

    private bool IsCachedWindow(ApplicationInfo application) =>
        application.ProcessId == processId && application.WindowTitle == windowTitle;

    private void SetWindow(ApplicationInfo application)
    {
        processId = application.ProcessId;
        windowTitle = application.WindowTitle;
        document = null;
        jumpListFileRetryCount = 0;
    }
}
