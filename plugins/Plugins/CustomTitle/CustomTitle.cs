using System;
using System.IO;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle;

/// <summary>
/// Customtitle class that implements the IDisposable interface so that it can be used in a using statement.
/// </summary>
[Plugin]
public class CustomTitlePlugin : IDisposable
{
    /// <summary>
    /// The custom title retriever used to get the custom title.
    /// </summary>
    private readonly CustomTitleRetreiver _customTitleRetreiver;

    /// <summary>
    /// The jump list recent file retriever.
    /// </summary>
    private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;

    /// <summary>
    /// The settings changes listener to listen for changes in the settings.
    /// </summary>
    private readonly IDisposable _settingsChangesListener;

    /// <summary>
    /// Initializes a new instance of the <see cref="CustomTitlePlugin"/> class.
    /// </summary>
    /// <param name="appSettings">The global application settings.</param>
    /// <param name="jumpListRecentFileRetriever">The jump list recent file retriever.</param>
    /// <param name="customTitleRetreiver">The custom title retriever.</param>
    public CustomTitlePlugin(GlobalAppSettings appSettings, JumpListRecentFileRetriever jumpListRecentFileRetriever, CustomTitleRetreiver customTitleRetreiver)
    {
        // This field must be set before OnSettingsChanged runs below, because that handler uses
        // it.
        this._jumpListRecentFileRetriever = jumpListRecentFileRetriever;

        this._customTitleRetreiver = customTitleRetreiver;

        var settingsSnapshot = appSettings.GetSnapshot();
        // The current setting is applied once before subscribing, so the retriever starts in the
        // right state even if no change event ever fires.
        this.OnSettingsChanged(settingsSnapshot);

        // The subscription is kept so Dispose can end it. After that, later setting changes no
        // longer reach the retriever.
        this._settingsChangesListener = appSettings.SafeSubscribe(this.OnSettingsChanged);

        var rulesDirectory = Path.Combine(settingsSnapshot.DataDir(), "Custom Titles");

        // Migration runs before creation. If an older file is moved in, the default is not
        // written, and a default written first would only be replaced again.
        MigrateRulesFile(Path.Combine(rulesDirectory, "CustomTitleApplications.txt"), customTitleRetreiver.GetLocalRulesFilePath());
        CreateRulesFile(customTitleRetreiver.GetLocalRulesFilePath());
    }

    /// <summary>
    /// Called when settings are changed.
    /// </summary>
    /// <param name="settings">The global application settings snapshot.</param>
    private void OnSettingsChanged(IGlobalAppSettingsSnapshot settings)
    {
        var customPluginSetting = settings.Get<bool?>(CustomTitlePluginSettings.CustomPluginSetting);
        // A missing (null) setting counts as disabled.
        var enabled = customPluginSetting.GetValueOrDefault();

        this._jumpListRecentFileRetriever.SetIsEnabled(enabled);
    }
    
    /// <summary>
    /// Migrates rules file.
    /// </summary>
    /// <param name="source">The source path.</param>
    /// <param name="destination">The destination path.</param>
    private void MigrateRulesFile(string source, string destination)
    {
        try
        {
            //nothing to migrate
            if (File.Exists(source) == false)
            {
                return;
            }

            //if content is same than with config, just delete
            if (File.ReadAllText(source) == Resource.CONFIGTITLECONTENT)
            {
                // An older file that still holds only the default content has nothing worth
                // keeping, so it is removed rather than moved.
                File.Delete(source);
                return;
            }

            if (File.Exists(destination))
            {
                //keep a destination that was already customized
                if (File.ReadAllText(destination) != Resource.CONFIGTITLECONTENT)
                {
                    // A destination the user already edited wins. The older file is left where it
                    // is, untouched.
                    return;
                }

                //destination only holds the default content, replace it
                File.Delete(destination);
                // File.Move throws when the destination exists, so the default-only destination is
                // deleted first.
                File.Move(source, destination);
                return;
            }

            // Ensure the destination directory exists
            EnsureDirectoryExists(destination);

            // At this point there is no destination file yet, and its directory now exists.
            File.Move(source, destination);
        }
        catch (Exception e)
        {
            // Errors are logged and swallowed so a failed migration does not stop the plugin from
            // loading.
            ApplicationLog.WriteError(e);
        }
    }
    
    /// <summary>
    /// Creates the default rules file at the specified path when it does not exist.
    /// </summary>
    /// <param name="path">The path to which the rule must be created.</param>
    private void CreateRulesFile(string path)
    {
        try
        {
            //don't override one when exist
            if (File.Exists(path) == false)
            {
                EnsureDirectoryExists(path);
                File.WriteAllText(path, Resource.CONFIGTITLECONTENT);
                ApplicationLog.WriteInfo("Created empty rules file {0}", path);
            }
        }
        catch (Exception e)
        {
            // A failure here is logged only, and the plugin then runs without a rules file.
            ApplicationLog.WriteError(e);
        }
    }

    /// <summary>
    /// Ensures if the directory of the specified path exists, otherwise creates it.
    /// </summary>
    /// <param name="path">The path to the new created file.</param>
    private static void EnsureDirectoryExists(string path)
    {
        // GetDirectoryName returns null for a root or bare path. The pattern match skips creation
        // in that case.
        if (Path.GetDirectoryName(path) is { } directory && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
    }

    /// <summary>
    /// Disposes the custom title plugin.
    /// </summary>
    public void Dispose()
    {
        // The listener is disposed first so no setting change reaches the retriever while it is
        // being torn down.
        _settingsChangesListener.Dispose();
        _customTitleRetreiver.Dispose();
    }
}

/// <summary>
/// Represents the service configuration for the custom title plugin.
/// </summary>
public class CustomTitlePluginServiceConfigurator : IServiceConfigurator
{
    /// <summary>
    /// The context of the plugin.
    /// </summary>
    private readonly PluginContext _pluginContext;

    /// <summary>
    /// Initializes a new instance of the <see cref="CustomTitlePluginServiceConfigurator"/> class.
    /// </summary>
    /// <param name="pluginContext">The plugin context.</param>
    public CustomTitlePluginServiceConfigurator(PluginContext pluginContext)
    {
        this._pluginContext = pluginContext;
    }

    /// <summary>
    /// Configures the services of the plugin.
    /// </summary>
    /// <param name="services">The service collection to configure.</param>
    public void ConfigureServices(IServiceCollection services)
    {
        // One instance is shared: the custom title retriever receives it, and it is also
        // registered so the plugin toggles that same object.
        var jumpListRecentFileRetriever = new JumpListRecentFileRetriever(); 
        
        var customTitleRetreiver = new CustomTitleRetreiver(this._pluginContext.AssemblyDir, this._pluginContext.ContentDir, jumpListRecentFileRetriever);
        
        services.AddSingleton<JumpListRecentFileRetriever>(jumpListRecentFileRetriever);
        // The same object is registered under both the interface and the concrete type, so every
        // consumer resolves one shared instance.
        services.AddSingleton<IDocumentRetreiver>(customTitleRetreiver);
        services.AddSingleton<CustomTitleRetreiver>(customTitleRetreiver);
    }
}
