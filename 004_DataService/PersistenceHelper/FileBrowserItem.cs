/*
 * Plain data records for file browser entries: an abstract base holds name, path, permissions and
 * a tag, and two subclasses add file details or a directory's child arrays, so DirectoryItem nodes
 * can form a tree of files and subdirectories.
 */
namespace WFM.DataService.PersistenceHelper
{
    public abstract class FileBrowserItem
    {
        public virtual string Name { get; set; }

        public virtual string Path { get; set; }

        public virtual PathPermissions Permissions { get; set; }

        public string Tag { get; set; }
    }

    public class FileItem : FileBrowserItem
    {
        public FileItem() { }

        /// <summary>
        /// Path is not set here; it stays null until assigned through the inherited setter.
        /// </summary>
        public FileItem(string name, string extension, long length, string location, string url, string tag, PathPermissions permissions)
        {
            Name = name;
            Extension = extension;
            Length = length;
            Location = location;
            Url = url;
            Tag = tag;
            Permissions = permissions;
        }

        public string Extension { get; set; }

        public long Length { get; set; }

        public string Location { get; set; }

        /// <summary>
        /// Only the getter is overridden, so writes still use the base setter and reads return the
        /// same stored value.
        /// </summary>
        public override string Path => base.Path;

        public string Url { get; set; }
    }

    public class DirectoryItem : FileBrowserItem
    {
        public DirectoryItem() { }

        /// <summary>
        /// The arrays are stored as given, so null stays null; FullPath is kept apart from Path.
        /// </summary>
        public DirectoryItem(string name, string location,
            string fullPath, string tag, PathPermissions permissions, FileItem[] files,
            DirectoryItem[] directories)
        {
            Name = name;
            FullPath = fullPath;
            Location = location;
            Files = files;
            Directories = directories;
            Tag = tag;
            Permissions = permissions;
        }

        public DirectoryItem[] Directories { get; set; }

        public FileItem[] Files { get; set; }

        public string FullPath { get; set; }

        public string Location { get; set; }

        public override string Path => base.Path;
    }
}
