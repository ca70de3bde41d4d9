using System;
using System.IO;

/// <summary>Fresh folders for one test's run: the player's files, and a copy of the shipped data it may change.</summary>
public static class TestFolders
{
    public static string NewPersistent()
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static string CopyOfData()
    {
        string target = NewPersistent();
        foreach (string name in new[] { "Resources", "StreamingAssets" })
        {
            string source = Path.Combine(AppContext.BaseDirectory, name);
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(target, name, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
        }
        return target;
    }
}
