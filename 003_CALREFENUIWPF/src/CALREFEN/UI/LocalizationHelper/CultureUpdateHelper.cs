/*
 * Switches the application's UI culture at run time and adds developer tooling for the Babel
 * translation files. ChangeTo pushes a culture into every localization layer and re-localizes view
 * models, and RefreshDisplay calls it twice to make all text re-evaluate. A main-window hotkey
 * turns on a right-click copy handler for TextBlocks and file watchers that reload translations
 * when Babel files change. When ApplicationSettings.IsDebug() is true, the watchers also mirror
 * edits from the source tree's Babel folder into the deployed files. Static fields keep these
 * registrations from being made twice.
 */
namespace CALREFEN.UI.LocalizationHelper
{
    using CALREFEN.Babel;
    using CALREFEN.Common.IO;
    using CALREFEN.Common.Utility;
    using CALREFEN.UI.Base;
    using CALREFEN.UI.WPF;
    using CALREFEN.UI.WPF.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using Telerik.Windows.Controls;
    using FileSystemEventArgs = System.IO.FileSystemEventArgs;
    using FileSystemWatcher = System.IO.FileSystemWatcher;
    using Rectangle = System.Drawing.Rectangle;
    using RenamedEventArgs = System.IO.RenamedEventArgs;
    using Thread = System.Threading.Thread;

    /// <summary>
    /// Provides the functionality to localize an application at run time.
    /// </summary>
    public static class CultureUpdateHelper
    {
        /// <summary>
        /// Set once the TextBlock class handler is registered. WPF class handlers cannot be
        /// removed, so this guard is the only thing that keeps the handler from being added again.
        /// </summary>
        private static bool _textCopyToClipboardOnRightMouseHandlerRegistered;
        /// <summary>
        /// Holds one watcher per deployed Babel file, each filtered on that file's name. It stays
        /// null until the first activation, so it also serves as the activation flag.
        /// </summary>
        private static List<FileSystemWatcher> _babelFileWatchers;
        /// <summary>
        /// Watches *.babel in the source tree's src/Babel folder. It stays null outside debug runs,
        /// or when no Projects.sln is found above the working directory.
        /// </summary>
        private static FileSystemWatcher _devBabelFilesWatcher;

        /// <summary>
        /// Changes to culture.
        /// </summary>
        /// <param name="culture">The culture.</param>
        public static void ChangeTo(CultureInfo culture)
        {
            // The chained assignment gives Babel, the current thread's culture and its UI culture
            // the same instance; only the calling thread is changed.
            Babel.CurrentCulture = Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = culture;

            // Telerik's localization manager is updated only when one exists.
            if (LocalizationManager.Manager != null) LocalizationManager.Manager.Culture = culture;

            if (Application.Current != null)
                foreach (Window window in Application.Current.Windows) window.Language = System.Windows.Markup.XmlLanguage.GetLanguage(culture.IetfLanguageTag);

            WPF.Localization.LocalizeDictionary.Instance.Culture = culture;

            // Runs last, so the view models that serve as a window's DataContext are re-localized
            // after every other layer already carries the new culture.
            ViewModelLocalizationHelper.Localize(Application.Current.Windows.OfType<FrameworkElement>().Select(x => x.DataContext).OfType<ViewModelBase>());
        }

        public static void RegisterBabelRefreshHotkey()
        {
            var mainWindow = Application.Current?.MainWindow;
            if (mainWindow != null)
            {
                // Removing the handler before adding it keeps repeated calls from subscribing it
                // twice.
                mainWindow.PreviewKeyDown -= OnMainWindowPreviewKeyDown;
                mainWindow.PreviewKeyDown += OnMainWindowPreviewKeyDown;
            }
        }

        private static void OnMainWindowPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The three-modifier test must come first. HasFlag only checks that the given bits are
            // set, so with Ctrl+Alt+Shift held the Ctrl+Shift test below would also be true. This
            // branch flips between translated text and source text.
            if (e.Key == Key.B && Keyboard.Modifiers.HasFlag(ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift))
            {
                Babel.DoNotBabel = !Babel.DoNotBabel;
                RegisterTextCopyToClipboardOnRightMouseHandler();
                ActivateBabelFileWatcher();
                RefreshDisplay();
            }
            else if (e.Key == Key.B && Keyboard.Modifiers.HasFlag(ModifierKeys.Control | ModifierKeys.Shift))
            {
                // Ctrl+Shift+B keeps the current mode and rereads the Babel files from disk before
                // refreshing.
                RegisterTextCopyToClipboardOnRightMouseHandler();
                ActivateBabelFileWatcher();
                Babel.ReloadBabelFiles();
                RefreshDisplay();
            }
        }

        private static void RegisterTextCopyToClipboardOnRightMouseHandler()
        {
            if (!_textCopyToClipboardOnRightMouseHandlerRegistered)
            {
                EventManager.RegisterClassHandler(typeof(TextBlock), UIElement.PreviewMouseRightButtonDownEvent, new MouseButtonEventHandler(TextBlock_PreviewMouseRightButtonDown));
                _textCopyToClipboardOnRightMouseHandlerRegistered = true;
            }
        }

        private static void TextBlock_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Ignores senders that are not TextBlocks and TextBlocks whose text is null.
            if (!(sender is TextBlock tb) || !(tb.Text is string text)) return;

            // Untranslated strings show as ***key*; for example, ***Hello* counts as debug text
            // and is copied as Hello.
            var isDebugText = text.StartsWith("***") && text.EndsWith("*");

            var modifiers = Keyboard.Modifiers;
            if (modifiers.HasFlag(ModifierKeys.Shift) || modifiers.HasFlag(ModifierKeys.Control))
            {
                // With Shift or Ctrl held on translated text, the handler first switches to source
                // text. That way the copied value is the source text, which is also the key used
                // below to find its Babel file.
                if (!isDebugText && !Babel.DoNotBabel && tb.FirstAncestor<Window>() is Window mainWindow)
                {
                    // Temporarily activate "no-babel" mode to see original source text in case we have actually a babelized text block
                    Babel.DoNotBabel = true;
                    // The position is taken relative to the window now, because the refresh can
                    // replace the TextBlock under the pointer.
                    var mousePos = e.GetPosition(mainWindow);
                    RefreshDisplay(() =>
                                   {
                                       // find text block again after refresh - original one may have been removed from visual tree!
                                       TextBlock tbNew = null;
                                       VisualTreeHelper.HitTest(mainWindow, null,
                                                                result =>
                                                                {
                                                                    tbNew = result.VisualHit as TextBlock;
                                                                    return tbNew == null ? HitTestResultBehavior.Continue : HitTestResultBehavior.Stop;
                                                                }
                                                              , new PointHitTestParameters(mousePos)
                                                               );

                                       // The recursive call sees DoNotBabel set, so it skips this
                                       // branch. It then copies the source text, flashes the block
                                       // and, with Ctrl held, opens the Babel file.
                                       if (tbNew != null) TextBlock_PreviewMouseRightButtonDown(tbNew, e);

                                       // restore flag after a short delay to give possible mouse event handlers enough time to handle event.
                                       new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.ApplicationIdle, (s, args) =>
                                                                                                                     {
                                                                                                                         // This 500 ms idle timer restores translated text,
                                                                                                                         // refreshes once more and then stops itself, so it
                                                                                                                         // fires only once.
                                                                                                                         Babel.DoNotBabel = false;
                                                                                                                         RefreshDisplay();
                                                                                                                         ((DispatcherTimer)s).Stop();
                                                                                                                     }, mainWindow.Dispatcher).Start();
                                   });
                    // Returns here because the copy already happened in the recursive call on the
                    // refreshed TextBlock.
                    return;
                }
            }

            if (isDebugText) text = text.Substring(3, text.Length - 4);   // remove '***' prefix and '*' suffix (from not-translated string)
            // This step is reached without modifiers, on debug text, or while source-text mode is
            // on, so every right click on a TextBlock copies its text.
            Clipboard.SetText(text);

            // Flashes the block pink for 250 ms; FillBehavior.Stop drops the animated value
            // afterwards, so the original background returns.
            tb.BeginAnimation(TextBlock.BackgroundProperty, new ObjectAnimationUsingKeyFrames
                                                            {
                                                                KeyFrames =
                                                                {
                                                                    new DiscreteObjectKeyFrame
                                                                    {
                                                                        KeyTime = KeyTime.FromPercent(0),
                                                                        Value = Brushes.DeepPink
                                                                    }
                                                                },
                                                                FillBehavior = FillBehavior.Stop,
                                                                Duration = new Duration(TimeSpan.FromMilliseconds(250))
                                                            });

            // The foreground turns white for the same 250 ms and is released in the same way
            // afterwards.
            tb.BeginAnimation(TextBlock.ForegroundProperty, new ObjectAnimationUsingKeyFrames
                                                            {
                                                                KeyFrames =
                                                                {
                                                                    new DiscreteObjectKeyFrame
                                                                    {
                                                                        KeyTime = KeyTime.FromPercent(0),
                                                                        Value = Brushes.White
                                                                    }
                                                                },
                                                                FillBehavior = FillBehavior.Stop,
                                                                Duration = new Duration(TimeSpan.FromMilliseconds(250))
                                                            });

            // open the babel file containing the text in the explorer.
            if (modifiers.HasFlag(ModifierKeys.Control))
            {
                // Only Ctrl opens a file; a key whose lookup gives a null or empty path opens
                // nothing.
                var babelFilePath = Babel.GetBabelFilePathForKey(text);
                // In debug runs that have a source-tree watcher, the file with the same name in
                // src/Babel is opened instead of the deployed copy.
                if (!string.IsNullOrEmpty(babelFilePath))
                    ProcessStart.OpenFileInExplorer(ApplicationSettings.IsDebug() && _devBabelFilesWatcher != null ? Path.Combine(_devBabelFilesWatcher.Path, Path.GetFileName(babelFilePath)) : babelFilePath);
            }
        }

        private static void ActivateBabelFileWatcher()
        {
            // Runs only once; the watcher list doubles as the activated flag.
            if (_babelFileWatchers != null) return;

            // Each Babel file gets a watcher on its own directory with its file name as the
            // filter, which OnDevBabelFileChanged later matches against.
            _babelFileWatchers = Babel.GetBabelFilePaths()
                                      .Select(x => new FileSystemWatcher(Path.GetDirectoryName(x), Path.GetFileName(x)))
                                      .ToList();
            _babelFileWatchers.ForEach(x =>
                                       {
                                           x.Changed += OnBabelFileChanged;
                                           x.Created += OnBabelFileChanged;
                                           x.Renamed += OnBabelFileChanged;
                                           // Changes, creations and renames all lead to a reload;
                                           // deletions are not subscribed.
                                           x.EnableRaisingEvents = true;
                                       });

            // If Babel files isn't located besides application executable, it is expected to be in Babel project
            // i.e. the application is running from Visual Studio 
            if (ApplicationSettings.IsDebug())
            {
                var currentDirectory = Environment.CurrentDirectory;
                var root = Path.GetPathRoot(currentDirectory);
                // Walks up through parent directories until one holds Projects.sln or the drive
                // root is reached; for example, starting from repo/bin/Debug it stops at repo if
                // repo contains the solution.
                while (currentDirectory != root && !CalrefenFile.Exists(Path.Combine(currentDirectory, "Projects.sln")))
                    currentDirectory = Directory.GetParent(currentDirectory).FullName;
                // If no solution is found anywhere above, the dev watcher stays null.
                if (currentDirectory == root) return;
                currentDirectory = Path.Combine(currentDirectory, "src", "Babel");
                if (Directory.Exists(currentDirectory))
                {
                    _devBabelFilesWatcher = new FileSystemWatcher(currentDirectory, "*.babel");
                    _devBabelFilesWatcher.Changed += OnDevBabelFileChanged;
                    _devBabelFilesWatcher.Created += OnDevBabelFileChanged;
                    _devBabelFilesWatcher.Renamed += OnDevBabelFileChanged;
                    _devBabelFilesWatcher.EnableRaisingEvents = true;
                }
            }
        }

        private static void OnBabelFileChanged(object sender, FileSystemEventArgs e)
        {
            // FileSystemWatcher raises events on a thread-pool thread, so the files are reloaded
            // here and only the display refresh is sent to the UI thread.
            Babel.ReloadBabelFiles();
            ThreadingOperations.BeginInvokeInAppThread(() => RefreshDisplay());
        }

        private static void OnDevBabelFileChanged(object sender, FileSystemEventArgs e)
        {
            // Only files that also exist among the deployed Babel files are mirrored. The lookup
            // compares each watcher's filter, which is a bare file name, with the name of the
            // changed file.
            var watcher = _babelFileWatchers.FirstOrDefault(x => x.Filter == e.Name);
            if (watcher == null) return;

            var targetPath = Path.Combine(watcher.Path, e.Name);
            try
            {
                // Deleting and then copying replaces the deployed file. The copy raises an event
                // on that file's watcher, which reloads the translations and refreshes the
                // display.
                if (CalrefenFile.Exists(targetPath)) CalrefenFile.Delete(targetPath);

                CalrefenFile.Copy(e.FullPath, targetPath);
            }
            catch (IOException)
            {
                // The file is still in use; a later change event copies it again.
            }
        }

        private static void RefreshDisplay(Action onRefreshed = null)
        {
            // While the parent culture is set, OverrideCulture carries the real culture's name;
            // for example, it holds de-DE while ChangeTo runs with de.
            var culture = Babel.CurrentCulture;
            Babel.OverrideCulture = culture.ToString();
            ChangeTo(culture.Parent);    // first change culture to a different one to force all babelized text blocks to refresh and babelize again
            // At ApplicationIdle, once the dispatcher has handled the work of the first switch,
            // the override is cleared and the real culture is set again. The callback is queued at
            // idle priority once more, so it runs after this second pass.
            ThreadingOperations.BeginInvokeInAppThread(() =>
                                                       {
                                                           Babel.OverrideCulture = null;
                                                           ChangeTo(culture);

                                                           if (onRefreshed != null) ThreadingOperations.BeginInvokeInAppThread(onRefreshed, DispatcherPriority.ApplicationIdle);
                                                       }, DispatcherPriority.ApplicationIdle);
        }
    }
}
