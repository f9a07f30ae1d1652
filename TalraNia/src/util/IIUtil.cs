using System.IO;

namespace TalraNia.util
{
    public static class IIUtil
    {
        /// <summary>
        /// Copies a folder with its files and subfolders into target, creating target as needed.
        /// </summary>
        public static void CopyDir(DirectoryInfo source, DirectoryInfo target)
        {
            target.Create();
            foreach (FileInfo file in source.GetFiles())
                file.CopyTo(Path.Combine(target.FullName, file.Name), true);
            foreach (DirectoryInfo dir in source.GetDirectories())
                CopyDir(dir, new DirectoryInfo(Path.Combine(target.FullName, dir.Name)));
        }
    }
}
