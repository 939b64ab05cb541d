/*
 * Wraps a slash-separated key-value path that always begins with '/', because instances come only
 * from Resolve, Root or Parent. Parent walks up one segment at a time until it reaches the root.
 */
namespace PrileNia.BlueCloud.Client.Model.KeyValueStore
{
    public class Path
    {
        private const char PATH_SEGMENT_SEPARATOR = '/';
        private readonly string path;

        private Path(string path)
        {
            this.path = path;
        }

        public Path Parent
        {
            get
            {
                // "/a/b" has its last separator at index 2 and gives "/a"; "/a" has it at index 0
                // and gives "/"; the parent of the root is the root again.
                int lastSeparator = this.path.LastIndexOf(PATH_SEGMENT_SEPARATOR);
                if (lastSeparator > 0)
                {
                    return new Path(this.path.Substring(0, lastSeparator));
                }
                else
                {
                    return new Path(PATH_SEGMENT_SEPARATOR.ToString());
                }
            }
        }

        public bool IsRoot
        {
            get => this.path.Equals(PATH_SEGMENT_SEPARATOR.ToString());
        }

        public static Path Root()
        {
            return Resolve(null);
        }


        public static Path Resolve(string path)
        {
            // null or "" gives "/", "a/b" gives "/a/b" and "/a/b" is kept as is. Nothing else is
            // normalised, so trailing and doubled slashes remain.
            if (path == null || path.Length == 0)
            {
                return new Path(PATH_SEGMENT_SEPARATOR.ToString());
            }
            if (path[0] != PATH_SEGMENT_SEPARATOR)
            {
                return new Path(string.Format("{0}{1}", PATH_SEGMENT_SEPARATOR, path));
            }
            return new Path(path);
        }

        public override string ToString()
        {
            return path;
        }
    }
}
