/*
 * Empties a folder by deleting its files, then each subdirectory recursively, while leaving the
 * folder itself in place.
 */
using System.IO;

namespace Ellenex.Misc
{
    public class FileUtilities
    {
        public static void FlushFolder(string path)
        {
            DirectoryInfo dir = new DirectoryInfo(path);

            foreach (FileInfo file in dir.GetFiles())
                file.Delete();

            foreach (DirectoryInfo subDirectory in dir.GetDirectories())
                subDirectory.Delete(true);
        }
    }
}
