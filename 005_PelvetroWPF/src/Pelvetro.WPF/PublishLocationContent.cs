using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Publishing a development or local location: the files it holds, and the zip file of a published version
    /// (in the location's "Published" folder, beside its SymList.xml) that SymLocation.DownloadAndExtract reads back.
    /// </summary>
    public static class PublishManager
    {
        public const string PublishedFolder = "Published";

        /// <summary>
        /// Matched against the lowercased extension, so ".DLL" and ".dll" are treated alike.
        /// </summary>
        private static readonly string[] publishedExtensions = { ".eql", ".equ", ".dll" };

        /// <summary>
        /// The libraries, documents and plug-in assemblies of a location, without its Published folder.
        /// </summary>
        public static IEnumerable<FileInfo> GetLocationFiles(DirectoryInfo root)
        {
            foreach (FileInfo file in root.EnumerateFiles())
            {
                if (publishedExtensions.Contains(file.Extension.ToLowerInvariant()))
                    yield return file;
            }

            foreach (DirectoryInfo directory in root.EnumerateDirectories())
            {
                // Any folder named Published, at any depth and in any case, is skipped, so earlier
                // zips are never offered again.
                if (string.Equals(directory.Name, PublishedFolder, StringComparison.OrdinalIgnoreCase))
                    continue;
                foreach (FileInfo file in GetLocationFiles(directory))
                    yield return file;
            }
        }

        /// <summary>
        /// The path of a file relative to the location's folder, with the platform's separators (as SymList and SymLocation hold them).
        /// </summary>
        public static string GetRelativePath(FileInfo file, DirectoryInfo root)
        {
            // With a location at C:\Loc, the file C:\Loc\Sub\a.eql gives "Sub\a.eql".
            return Path.GetRelativePath(root.FullName, file.FullName);
        }

        /// <summary>
        /// Writes the given files into a new zip file, each at its path relative to the location, and returns them.
        /// </summary>
        public static List<PublishedFile> MakeZipFile(IEnumerable<FileInfo> files, DirectoryInfo root, string zipFileName)
        {
            List<PublishedFile> result = new List<PublishedFile>();
            // Create mode makes a new file and fails if it exists, which is why the caller checks
            // for an existing zip first.
            using (ZipArchive archive = ZipFile.Open(zipFileName, ZipArchiveMode.Create))
            {
                foreach (FileInfo file in files)
                {
                    string relativePath = GetRelativePath(file, root);
                    archive.CreateEntryFromFile(file.FullName, relativePath.Replace('\\', '/'));   // zip entries hold '/'
                    result.Add(new PublishedFile(file, relativePath));
                }
            }
            return result;
        }

        /// <summary>
        /// When the location was last published: the time of the newest zip file in its Published folder.
        /// </summary>
        public static DateTime? LastPublished(DirectoryInfo root)
        {
            DirectoryInfo published = new DirectoryInfo(Path.Combine(root.FullName, PublishedFolder));
            if (!published.Exists)
                return null;
            // The newest zip by UTC write time is used. The result is null when the folder is
            // missing or holds no zip.
            FileInfo last = published.EnumerateFiles("*.zip").OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault();
            return last?.LastWriteTimeUtc;
        }
    }

    /// <summary>
    /// The Publish dialog of a location: which of its files go into the published version (those changed since
    /// the last publish are checked), the version number and the zip file name.
    /// </summary>
    public class PublishLocationContent : ContentBase
    {
        public List<PublishFileItem> Files { get; }
        public string Version { get; }
        public string FileName { get; set; }
        public string LocationName { get; }

        public IEnumerable<FileInfo> IncludedFiles => Files.Where(f => f.IsIncluded).Select(f => f.File);

        public PublishLocationContent(ContentBase parentContent, List<FileInfo> allFiles, SymLocation location) : base(parentContent)
        {
            DirectoryInfo root = new DirectoryInfo(location.EditablePath);
            DateTime? lastPublished = PublishManager.LastPublished(root);

            LocationName = location.LocationName;
            Version = location.DevelopmentVersion.ToString("D4");
            // For example, development version 12 gives "Version0012.zip".
            FileName = $"Version{Version}.zip";
            Files = allFiles
                .Select(f => new PublishFileItem(f, PublishManager.GetRelativePath(f, root), lastPublished == null || f.LastWriteTimeUtc > lastPublished))
                .OrderBy(f => f.RelativePath)
                .ToList();
            ViewModel = new PublishLocationViewModel(this);
        }

        internal override CommandBindingCollection SetupCommands()
        {
            var commandBindings = base.SetupCommands();
            commandBindings.Add(new CommandBinding(CommandList.OkCommand, ExecuteOk, CanExecuteOk));
            return commandBindings;
        }

        private void CanExecuteOk(object sender, CanExecuteRoutedEventArgs e)
        {
            // OK stays disabled for a blank name or one with invalid file name characters such as
            // separators. This keeps Path.Combine in the command inside the Published folder.
            e.CanExecute = !string.IsNullOrWhiteSpace(FileName) && FileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
            e.Handled = true;
        }

        private void ExecuteOk(object sender, ExecutedRoutedEventArgs e)
        {
            if (View is Window view)
            {
                // Setting DialogResult closes the dialog and makes ShowDialog return true.
                view.DialogResult = true;
            }
        }
    }

    /// <summary>
    /// A file of the location in the Publish dialog, and whether it goes into the published version.
    /// </summary>
    public class PublishFileItem : MathNotifyBase
    {
        private bool isIncluded;

        public FileInfo File { get; }
        public string RelativePath { get; }
        /// <summary>
        /// Local time is shown here, while the pre-check uses UTC.
        /// </summary>
        public DateTime LastWriteTime => File.LastWriteTime;

        public bool IsIncluded
        {
            get => isIncluded;
            set
            {
                // Change is raised on every set, even when the value does not change.
                isIncluded = value;
                OnPropertyChanged(nameof(IsIncluded));
            }
        }

        public PublishFileItem(FileInfo file, string relativePath, bool isIncluded)
        {
            File = file;
            RelativePath = relativePath;
            this.isIncluded = isIncluded;
        }
    }

    public class PublishLocationViewModel : ViewModelBase
    {
        private readonly PublishLocationContent content;

        public override ContentBase Content => content;

        public List<PublishFileItem> Files => content.Files;
        public string Version => content.Version;
        public string LocationName => content.LocationName;

        public string FileName
        {
            get => content.FileName;
            set => content.FileName = value;
        }

        public PublishLocationViewModel(PublishLocationContent content)
        {
            this.content = content;
        }
    }
}
