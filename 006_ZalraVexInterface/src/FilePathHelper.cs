using System.IO;

namespace ZalraVex.Interface
{
    /// <summary>
    /// Resolves the file names a POS sends: the EI server changes its working directory to its
    /// install folder at start-up, so relative names are taken from the folder it was started in.
    /// </summary>
    public static class FilePathHelper
    {
        /// <summary>The working directory at start-up (set by the EI server before it changes it).</summary>
        public static string OriginalWorkingDirectory { get; set; }

        public static string GetPathFromOriginalWorkingDirectory(string fileName)
        {
            if (Path.IsPathRooted(fileName) || string.IsNullOrEmpty(OriginalWorkingDirectory))
                return Path.GetFullPath(fileName);
            return Path.GetFullPath(Path.Combine(OriginalWorkingDirectory, fileName));
        }
    }
}
