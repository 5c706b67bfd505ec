using System.Collections.Generic;

namespace Lorsavo.MagicLens.Core.Utils
{
    /// <summary>
    /// Paths and URLs written with forward slashes.
    /// </summary>
    public static class PathUtils
    {
        /// <summary>
        /// Joins two parts with exactly one "/" between them.
        /// </summary>
        public static string CombinePathForward(this string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1))
            {
                return path2;
            }
            if (string.IsNullOrEmpty(path2))
            {
                return path1;
            }
            return path1.TrimEnd('/', '\\') + "/" + path2.TrimStart('/', '\\');
        }

        /// <summary>
        /// Writes the path with forward slashes and resolves its "." and ".." segments.
        /// </summary>
        public static string Normalize(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            string[] segments = path.Replace('\\', '/').Split('/');
            var result = new List<string>();
            for (int i = 0; i < segments.Length; i++)
            {
                string segment = segments[i];
                if (segment == "." || (segment.Length == 0 && i > 0 && i < segments.Length - 1))
                {
                    continue;
                }
                if (segment == ".." && result.Count > 0 && result[result.Count - 1] != ".." && result[result.Count - 1].Length > 0)
                {
                    result.RemoveAt(result.Count - 1);
                    continue;
                }
                result.Add(segment);
            }
            return string.Join("/", result);
        }
    }
}
