using UnityEngine;
using System.IO;

/// <summary>
/// Common Input Output Manager.
/// </summary>
public class T6IO
{
    /// <summary>
    /// Checks the and create file.
    /// </summary>
    /// <param name="Path">Path.</param>
    static public bool CheckAndCreateFile(string Path)
    {
        // First create direcotries (if not exsits).
        string[] DirectoryList = Path.Split('/');
        // The loop stops before the last segment because that segment is the file name. Each pass
        // grows the prefix by one folder, for example "a/" and then "a/b/" for "a/b/c.json".
        string DirectoryToSearch = string.Empty;
        for (int i = 0; i < DirectoryList.Length - 1; ++i)
        {
            DirectoryToSearch += DirectoryList[i] + "/";

            if (!Directory.Exists(DirectoryToSearch))
            {
                // Parents are always created before their children, because the prefix grows one
                // level at a time.
                Directory.CreateDirectory(DirectoryToSearch);
            }
        }

        // Second, create file (if not exsits).
        string SubPath = DirectoryToSearch + DirectoryList[DirectoryList.Length - 1];
        if (!File.Exists(SubPath))
        {
            // The stream is closed at once so later writes to the same path are not blocked by an
            // open handle.
            FileStream FStream = File.Create(SubPath);
            FStream.Close();
            // Returns false when the file had to be created and true when it already existed.
            // Callers use this to decide whether to seed the file.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks the and create json file.
    /// </summary>
    /// <param name="Path">Path.</param>
    static public void CheckAndCreateJsonFile(string Path)
    {
        if (!CheckAndCreateFile(Path))
        {
            // A new file is seeded with an empty object, so a reader never parses an empty file. A
            // file that already exists is never overwritten here.
            File.WriteAllText(Path, "{}");
        }
    }

    static public void CheckAndWriteJsonFile(string Path, string Json)
    {
        CheckAndCreateJsonFile(Path);
        // The file is made first so its folders exist before the write.
        File.WriteAllText(Path, Json);
    }
}
