namespace Plugins.CustomTitle;

public static class CustomTitlePluginSettings
{
    /// <summary>
    /// Global setting that turns on looking up documents' full paths in the jump lists.
    /// </summary>
    public const string CustomPluginSetting = "CustomTitle.JumpListRecentFilesEnabled";
}
