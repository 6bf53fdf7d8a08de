using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZENLANIX.Client.Shared.Services
{
    /// <summary>
    /// A file system rooted at a folder of the device; paths are relative to that folder.
    /// </summary>
    public class DirectoryFileSystem : IFileSystem
    {
        public DirectoryFileSystem(string root)
        {
            File = new Files(root);
            Directory = new Directories(root);
        }

        public bool IsReadonly
        {
            get { return false; }
        }

        public IFSFiles File { get; private set; }

        public IFSDirectories Directory { get; private set; }

        private class Files : IFSFiles
        {
            private readonly string root;

            public Files(string root)
            {
                this.root = root;
            }

            public bool Exists(string file)
            {
                return System.IO.File.Exists(Path.Combine(root, file));
            }

            public void Delete(string file)
            {
                System.IO.File.Delete(Path.Combine(root, file));
            }

            public bool Move(string from, string to, bool overwrite)
            {
                if (!Exists(from) || (!overwrite && Exists(to)))
                    return false;
                System.IO.File.Move(Path.Combine(root, from), Path.Combine(root, to), overwrite);
                return true;
            }

            public bool Copy(string from, string to, bool overwrite)
            {
                if (!Exists(from) || (!overwrite && Exists(to)))
                    return false;
                System.IO.File.Copy(Path.Combine(root, from), Path.Combine(root, to), overwrite);
                return true;
            }

            /// <summary>
            /// Writing replaces the file, creating its folder when needed.
            /// </summary>
            public Stream OpenStream(string file, FileFlags access)
            {
                var path = Path.Combine(root, file);
                if (!access.HasFlag(FileFlags.Write))
                    return System.IO.File.OpenRead(path);
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));
                return System.IO.File.Create(path);
            }
        }

        private class Directories : IFSDirectories
        {
            private readonly string root;

            public Directories(string root)
            {
                this.root = root;
            }

            public bool Exists(string directory)
            {
                return System.IO.Directory.Exists(Path.Combine(root, directory));
            }

            public void Delete(string directory)
            {
                System.IO.Directory.Delete(Path.Combine(root, directory), true);
            }

            public bool Move(string from, string to, bool overwrite)
            {
                if (!Exists(from) || Exists(to))
                    return false;
                System.IO.Directory.Move(Path.Combine(root, from), Path.Combine(root, to));
                return true;
            }

            public void Create(string directory)
            {
                System.IO.Directory.CreateDirectory(Path.Combine(root, directory));
            }

            public IEnumerable<string> GetFiles(string directory)
            {
                return System.IO.Directory.GetFiles(Path.Combine(root, directory)).Select(Path.GetFileName);
            }

            public IEnumerable<string> GetDirectories(string directory)
            {
                return System.IO.Directory.GetDirectories(Path.Combine(root, directory)).Select(Path.GetFileName);
            }
        }
    }
}
