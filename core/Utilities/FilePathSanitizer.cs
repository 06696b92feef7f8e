using System.Linq;

namespace Pegasus.Common.Utilities
{
    public static class FilePathSanitizer
    {
        private static readonly char[] IllegalFileNameChars =
            "<>:\"/\\|?*".Concat(Enumerable.Range(0, 32).Select(i => (char)i)).ToArray();

        /// <summary>
        /// Removes the characters that Windows forbids in a file name; null stays null.
        /// </summary>
        public static string RemoveIllegalCharFromFileName(string fileName)
        {
            return fileName == null ? null : new string(fileName.Where(c => !IllegalFileNameChars.Contains(c)).ToArray());
        }
    }
}
