using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle
{
	/// <summary>
	/// Maps a window's process name and title to a document group and document name, using
	/// tab-separated rules read lazily from a local and a common rules file. Results are kept per
	/// application in RecentFileCache, and a change to the local rules file forces the rules to be
	/// read again.
	/// </summary>
	[DocumentRetreiver(DocumentCacheOption = default(DocumentCacheOption), CallOrder = 11)]
	public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
	{
		private readonly string commonRulesDir;
		private readonly string localRulesDir;
		private readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
		private readonly RecentFileCache recentFileCache;
		private readonly object syncLock = new object();
		/// <summary>
		/// Watches only the local rules file; edits to the common file are picked up only after
		/// some other event clears the cached rules.
		/// </summary>
		private CustomTitleFileWatcher rulesFileWatcher;
		private string _localRulesFilePath;
		private string _commonRulesFilePath;
		/// <summary>
		/// Null means the rules have not been read yet or must be read again on the next access.
		/// </summary>
		private Rule[] _rules;

		/// <summary>
		/// The first access also starts the file watcher, so watching begins only when GetDocument
		/// first needs the rules.
		/// </summary>
		private string localRulesFilePath
		{
			get
			{
				if (_localRulesFilePath == null)
				{
					_localRulesFilePath = GetLocalRulesFilePath();
					StartRulesFileWatcher();
				}
				return _localRulesFilePath;
			}
		}

		private string commonRulesFilePath => _commonRulesFilePath ?? (_commonRulesFilePath = GetCommonRulesFilePath());

		/// <summary>
		/// Rule has no Equals override, so Union compares by reference and keeps every rule. Local
		/// rules come first, and because the first usable rule wins, they take priority over common
		/// rules.
		/// </summary>
		private Rule[] rules =>
			_rules ?? (_rules = ReadFile(localRulesFilePath).Union(ReadFile(commonRulesFilePath)).ToArray());
		
		public string GetCommonRulesFilePath()
		{
			return Path.Combine(commonRulesDir, "CustomTitleApplications.txt");
		}

		public string GetLocalRulesFilePath()
		{
			return Path.Combine(localRulesDir, "CustomTitleApplications.txt");
		}


		public CustomTitleRetreiver(string commonRulesDir, string localRulesDir, JumpListRecentFileRetriever jumpListRecentFileRetriever)
		{
			this.commonRulesDir = commonRulesDir;
			this.localRulesDir = localRulesDir;
			this.jumpListRecentFileRetriever = jumpListRecentFileRetriever;
			recentFileCache = new RecentFileCache();
		}
		
      
		/// <summary>
		/// Runs under syncLock, so rule reloads and watcher changes cannot interleave with
		/// matching. The first rule whose process name matches case-insensitively and that yields a
		/// non-empty group name decides the result.
		/// </summary>
		public DocumentInfo GetDocument(ApplicationInfo application)
		{
			lock (syncLock)
			{
				if (rules == null)
					return null;
				
				var cachedDocument = recentFileCache.GetOrClearFromCache(application);
				if (cachedDocument != null)
				{
					return cachedDocument;
				}
				
				foreach (var rule in rules.Where(r => string.Equals(application.ProcessName, r.ProcessName, StringComparison.InvariantCultureIgnoreCase)))
				{
					string documentGroupName = "";
					string documentName = "";

					#region Evaluate

					// With a replacement, the whole title after substitution becomes the group
					// name, and a pattern that does not match skips the rule. Without one, the
					// first non-empty trimmed capture group is used. For example, "^(.*) -
					// Editor$" on "notes.txt - Editor" gives "notes.txt".
					if (rule.TitleReplacement != null)
					{
						string newWindowTitle;
						bool replacementOccurred = TryReplace(application.WindowTitle, rule.TitlePattern, rule.TitleReplacement,
							out newWindowTitle);

						if (!replacementOccurred)
							continue;

						documentGroupName = newWindowTitle;
					}
					else
					{
						var match = Regex.Match(application.WindowTitle, rule.TitlePattern);
						if (match.Success && match.Groups.Count >= 2)
						{
							for (var i = 1; i < match.Groups.Count; i++)
							{
								documentGroupName = match.Groups[i].ToString().Trim();

								if (!string.IsNullOrEmpty(documentGroupName))
									break;
							}
						}
					}
					// With no document pattern, the document name is the same as the group name.
					if (rule.DocumentPattern != null)
					{
						if (rule.DocumentReplacement != null)
						{
							string newWindowTitle;
							bool replacementOccurred = TryReplace(application.WindowTitle, rule.DocumentPattern,
								rule.DocumentReplacement,
								out newWindowTitle);

							if (!replacementOccurred)
								continue;

							documentName = newWindowTitle;
						}
						else
						{
							var match = Regex.Match(application.WindowTitle, rule.DocumentPattern);
							if (match.Success && match.Groups.Count >= 2)
							{
								for (var i = 1; i < match.Groups.Count; i++)
								{
									documentName = match.Groups[i].ToString().Trim();

									if (!string.IsNullOrEmpty(documentName))
										break;
								}
							}
						}
					}
					else
					{
						documentName = documentGroupName;
					}

					#endregion

					// Also skips patterns that have no capture group or whose groups are all
					// blank.
					if (string.IsNullOrEmpty(documentGroupName))
						continue;

					DocumentInfo result;
					// Prefers the full path from the jump list over the name taken from the title.
					if (jumpListRecentFileRetriever.IsEnabled)
					{
						var (fullPath, retryExceeded) =
							jumpListRecentFileRetriever.GetRecentFilePathDocument(documentGroupName, application.ProcessId.Value);
						
						result = new DocumentInfo
						{
							DocumentGroupName = documentGroupName,
							DocumentName = fullPath ?? documentName,
							DocumentType = "Generic",
						};

						// Without caching, the next call asks the jump list again for the same
						// application.
						if (retryExceeded)
						{
							//If the jumplist return an item or the retryCount exceeds we will cache the return
							if (fullPath != null || recentFileCache.CheckJumpListFileRetryExceeded(true))
							{
								recentFileCache.Cache(application, result);
							}
						}
					}
					else
					{
						result = new DocumentInfo
						{
							DocumentGroupName = documentGroupName,
							DocumentName = documentName,
							DocumentType = "Generic"
						};

						recentFileCache.Cache(application, result);
					}

					return result;
				}

				return null;
			}
		}
		
		
		/// <summary>
		/// Counts matches inside the evaluator so the method can report whether anything was
		/// replaced. match.Result expands references such as $1 in the replacement string. With
		/// zero matches, the output equals the input title.
		/// </summary>
		private bool TryReplace(string windowTitle, string titleRegex, string replaceString, out string newWindowTitle)
		{
			int replacementCount = 0;
			newWindowTitle = Regex.Replace(
				windowTitle,
				titleRegex,
				match =>
				{
					replacementCount++;
					return match.Result(replaceString);
				});
			return replacementCount > 0;
		}

		/// <summary>
		/// Takes the lock so disposal cannot overlap a GetDocument call that is starting the
		/// watcher.
		/// </summary>
		public void Dispose()
		{
			lock (syncLock)
			{
				StopRulesFileWatcher();
			}
		}

		/// <summary>
		/// Stops any existing watcher first, so at most one stays subscribed. A failure is logged,
		/// and rules then stay as loaded until something else clears them.
		/// </summary>
		private void StartRulesFileWatcher()
		{
			try
			{
				StopRulesFileWatcher();

				rulesFileWatcher = new CustomTitleFileWatcher(localRulesFilePath);
				rulesFileWatcher.Changed += OnRulesFileChanged;
				rulesFileWatcher.Start();
			}
			catch (Exception ex)
			{
				ApplicationLog.WriteError(ex);
			}
		}

		private void StopRulesFileWatcher()
		{
			if (rulesFileWatcher != null)
			{
				rulesFileWatcher.Stop();
				rulesFileWatcher.Changed -= OnRulesFileChanged;
				rulesFileWatcher = null;
			}
		}

		/// <summary>
		/// Only drops the parsed rules; documents already in recentFileCache are not cleared.
		/// </summary>
		private void OnRulesFileChanged(object sender, EventArgs e)
		{
			lock (syncLock)
			{
				_rules = null;
			}
		}

		/// <summary>
		/// A missing file gives empty text and so no rules. A line counts as a rule only if it does
		/// not start with "#" and has a tab after its first character, so the process name is never
		/// empty. Columns are: 0 process, 1 title pattern, 2 document pattern, 6 document
		/// replacement, 7 title replacement. Any error is logged and yields an empty array.
		/// </summary>
		static Rule[] ReadFile(string filePath)
		{
			try
			{
				var text = "";
				IOHelper.PerformIOActionWithRetry(() =>
				{
					if (File.Exists(filePath))
					{
						text = File.ReadAllText(filePath, Encoding.UTF8);
					}
				});

				return
					text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
						.Where(r => !r.StartsWith("#") && r.IndexOfAny(new[] { '\t' }) > 0)
						.Select(l =>
						{
							var parts = l.Split('\t');
							return new Rule
							{
								ProcessName = parts[0].Trim(),
								TitlePattern = parts[1].Trim(),
								DocumentPattern = GetPart(parts, 2),
								TitleReplacement = GetPart(parts, 7),
								DocumentReplacement = GetPart(parts, 6),
							};
						})
						.ToArray();
			}
			catch (Exception ex)
			{
				ApplicationLog.WriteError(ex);
				return Array.Empty<Rule>();
			}
		}

		/// <summary>
		/// Returns null when the column is absent or blank after trimming, which is what lets the
		/// matching code treat the option as unset.
		/// </summary>
		internal static string GetPart(string[] parts, int index)
		{
			if (parts.Length <= index)
				return null;

			var result = parts[index]?.Trim();

			return !string.IsNullOrEmpty(result) ? result : null;
		}

		private class Rule
		{
			public string ProcessName { get; set; }
			public string TitlePattern { get; set; }
			public string DocumentPattern { get; set; }
			public string TitleReplacement { get; set; }
			public string DocumentReplacement { get; set; }
		}
	}
}
