/*
 * Supplies document information for windows of the tracked application by matching the window
 * title against a measurements export file. GetDocumentInfo pulls a base name out of the title,
 * refreshes a per-major-version cache from the export only when the file's last write time
 * changes, and looks the name up among records keyed by file name without extension. The two
 * dictionaries are state shared across calls, and the retriever is registered as a singleton, so
 * they last for the process. UpdateMeasurements must run before the lookup so the cache entry for
 * that version exists.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Finkit.ManicTime.Shared.Helpers;
using Microsoft.Extensions.DependencyInjection;
using ManicTime;

namespace Plugins.BluebeamRevu
{
    public class BluebeamRevuPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<IDocumentRetreiver, BluebeamRevuRetriever>();
        }
    }

    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.ClearOnTrackerShutdown)]
    public class BluebeamRevuRetriever : DocumentRetreiverBase
    {
        protected override bool CheckForProcess(ApplicationInfo application)
        {
            var p = application.ProcessName;
            if( p == null )
                return false;
            // Matching ignores case, so either name in any casing counts as the tracked process.
            return p.IsAnyOfIgnoringCase( "Revu", "BluebeamItemStorm" );
        }

        /// <summary>
        /// UTC last write time of the export at its last load, per major version;
        /// UpdateMeasurements compares it to skip rereading an unchanged file.
        /// </summary>
        readonly Dictionary<int, DateTime> measurementsLastWriteTimes = [];
        /// <summary>
        /// Per major version, records keyed by file name without extension; an empty dictionary
        /// marks an export that was missing when first checked.
        /// </summary>
        readonly Dictionary<int, IReadOnlyDictionary<string, CachedDocument>> measurements = [];

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            // The major version selects both the export folder and the cache entry, so without it
            // nothing can be looked up.
            if( !application.ProductMajorPart.HasValue )
                return null;

            try
            {
                var baseName = ExtractBaseName( application.WindowTitle );
                if( baseName == null )
                    return null;

                UpdateMeasurements( application.ProductMajorPart.Value );

                // TrimEnd removes every trailing asterisk, so a title name of Plan* and one of
                // Plan find the same record.
                var measurement = measurements.GetValueOrDefault( application.ProductMajorPart.Value )?
                    .GetValueOrDefault( baseName.TrimEnd( '*' ) );

                if( measurement == null )
                {
                    // A miss is logged only when the name had no trailing asterisk; both cases
                    // return null.
                    if( !baseName.EndsWith( "*" ) )
                    {
                        ApplicationLog.WriteInfo("Measurement info not found for '{0}'", baseName );
                        return null;
                    }
                    return null;
                }

                return ToDocumentInfo( measurement );
            }
            catch( Exception ex )
            {
                // Any exception in the lookup is logged and turned into a null result instead of
                // being propagated.
                ApplicationLog.WriteError( ex );
                return null;
            }
        }

        string? ExtractBaseName( string? windowTitle )
        {
            if( string.IsNullOrEmpty( windowTitle ) )
                return null;
            // The second pattern is tried only when the first yields null, that is when it fails
            // to match, has no capture group or is itself invalid.
            return ExtractByRegEx( StringTable.Text( 36927 ), windowTitle )
                   ??
                   ExtractByRegEx( StringTable.Text( 36932 ), windowTitle );

            static string? ExtractByRegEx( string regEx, string input )
            {
                Match m;
                try
                {
                    // Both patterns come from the string table, so an invalid pattern is caught
                    // here and treated as no match.
                    m = Regex.Match( input, regEx );
                }
                catch( Exception ex )
                {
                    ApplicationLog.WriteError( ex );
                    return null;
                }
                if( !m.Success || m.Groups.Count < 2 )
                    return null;
                // Skip(1) drops group 0, the whole match, so this returns the first capture group
                // trimmed; an unmatched group gives an empty string, not null.
                return m.Groups.Cast<Group>().Skip( 1 ).Select( x => x.ToString().Trim() ).FirstOrDefault();
            }
        }

        void UpdateMeasurements( int majorProductVersion )
        {
            var measurementsFile = new FileInfo( GetMeasurementsFile( majorProductVersion ) );
            if( !measurementsFile.Exists )
            {
                // Storing an empty dictionary on the first miss makes the error log once per
                // version; a cache loaded earlier stays in use if the file later disappears.
                if( !measurements.ContainsKey( majorProductVersion ) )
                {
                    ApplicationLog.WriteError( "Bluebeam Revu measurements export '{0}' not found!", measurementsFile.FullName );
                    measurements.Add( majorProductVersion, ReadOnlyDictionary<string, CachedDocument>.Empty );
                }
                return;
            }

            // A missing timestamp reads as default(DateTime), so once the file appears after an
            // empty placeholder the times differ and the file is loaded.
            if( measurements.GetValueOrDefault( majorProductVersion ) != null
                &&
                measurementsFile.LastWriteTimeUtc == measurementsLastWriteTimes.GetValueOrDefault( majorProductVersion ) )
            {
                return;
            }

            // Records sharing a name without extension, such as A.pdf and A.tif under key A,
            // collapse to the one with the latest Modified; keys compare case-sensitively.
            measurements[ majorProductVersion ] = ExtractMeasurements( measurementsFile )
                .Select( x => new Pair<string, CachedDocument>( Path.GetFileNameWithoutExtension( x.FileName ), x ) )
                .GroupBy( x => x.First )
                .Select( x => x.OrderByDescending( d => d.Second.Modified ).First() )
                .ToDictionary(
                    x => x.First,
                    x => x.Second );

            // The time is stored even when extraction failed and gave no records, so a broken file
            // is not reread until it is written again.
            measurementsLastWriteTimes[ majorProductVersion ] = measurementsFile.LastWriteTimeUtc;
        }

        CachedDocument[] ExtractMeasurements( FileInfo measurementsFile )
        {
            try
            {
                using var fileStream = measurementsFile.OpenRead();
                using var reader = new BinaryReader( fileStream, Encoding.UTF8 );
                return DocumentIndexReader.ReadDocuments( reader );
            }
            catch( Exception ex )
            {
                // A read or format error yields an empty array instead of an exception, which
                // leaves an empty cache for that version.
                ApplicationLog.WriteError( "Could not extract measurements from {0}\n{1}", measurementsFile.FullName, ex );
                return [];
            }
        }

        /// <summary>
        /// The group is the bare file name while the document name is the full path, so same-named
        /// files in different folders share a group.
        /// </summary>
        DocumentInfo ToDocumentInfo( CachedDocument d )
        {
            return
            new DocumentInfo
            {
                DocumentGroupName = d.FileName,
                DocumentName = Path.Combine( d.Directory, d.FileName ),
                DocumentType = "Bluebeam Revu measurements export"
            };
        }

        /// <summary>
        /// For major version 21 this resolves to Tally\21\Events.dat under the vendor's folder in
        /// the user's roaming application data folder.
        /// </summary>
        string GetMeasurementsFile( int majorProductVersion ) =>
            Path.Combine(
                Path.Combine(
                    Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ),
                    $"Bluebeam Software\\Tally\\{majorProductVersion}" ),
                @"Events.dat" );
    }
}
