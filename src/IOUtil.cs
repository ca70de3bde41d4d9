using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Text and binary files under Application.persistentDataPath. Every file is named by a file name
/// and a sub folder of the persistent folder; missing folders are created on save.
/// </summary>
public static class IOUtil
{
    private static string GetFolder(string subFolder)
    {
        return Path.Combine(Application.persistentDataPath, subFolder ?? string.Empty);
    }

    private static string GetPath(string fileName, string subFolder)
    {
        return Path.Combine(GetFolder(subFolder), fileName);
    }

    /// <summary>
    /// Null when the file does not exist or cannot be read.
    /// </summary>
    public static string LoadText(string fileName, string subFolder)
    {
        string path = GetPath(fileName, subFolder);
        if (!File.Exists(path))
        {
            return null;
        }

        try
        {
            return File.ReadAllText(path);
        }
        catch (IOException e)
        {
            Debug.LogError("Could not read " + path + ": " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// With safeWrite the text goes to a temporary file first and then replaces the old file, so
    /// an interrupted save never leaves half a file behind.
    /// </summary>
    public static bool SaveText(string text, string fileName, string subFolder, bool safeWrite = true)
    {
        string path = GetPath(fileName, subFolder);
        try
        {
            Directory.CreateDirectory(GetFolder(subFolder));
            if (safeWrite)
            {
                string tempPath = path + ".tmp";
                File.WriteAllText(tempPath, text);
                File.Move(tempPath, path, true);
            }
            else
            {
                File.WriteAllText(path, text);
            }
            return true;
        }
        catch (IOException e)
        {
            Debug.LogError("Could not write " + path + ": " + e.Message);
            return false;
        }
    }

    public static bool SaveBinary(byte[] data, string fileName, string subFolder)
    {
        string path = GetPath(fileName, subFolder);
        try
        {
            Directory.CreateDirectory(GetFolder(subFolder));
            File.WriteAllBytes(path, data);
            return true;
        }
        catch (IOException e)
        {
            Debug.LogError("Could not write " + path + ": " + e.Message);
            return false;
        }
    }

    public static bool FileExists(string fileName, string subFolder)
    {
        return File.Exists(GetPath(fileName, subFolder));
    }

    /// <summary>
    /// False when the original file is missing, or when the new name is taken and overwrite is off.
    /// </summary>
    public static bool RenameFile(string originalFileName, string newFileName, string subFolder, bool overwrite)
    {
        string originalPath = GetPath(originalFileName, subFolder);
        string newPath = GetPath(newFileName, subFolder);
        if (!File.Exists(originalPath) || (!overwrite && File.Exists(newPath)))
        {
            return false;
        }

        try
        {
            File.Move(originalPath, newPath, overwrite);
            return true;
        }
        catch (IOException e)
        {
            Debug.LogError("Could not rename " + originalPath + ": " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// The names of the files in the sub folder that end in extension, sorted, leaving out the
    /// excluded names (compared without extension). An absent folder gives an empty array.
    /// </summary>
    public static string[] GetFilesIn(string subFolder, string extension, bool removeExtension, string[] excludedNames)
    {
        string folder = GetFolder(subFolder);
        List<string> names = new List<string>();
        if (!Directory.Exists(folder))
        {
            return names.ToArray();
        }

        string[] paths = Directory.GetFiles(folder, "*" + extension);
        System.Array.Sort(paths, System.StringComparer.Ordinal);
        foreach (string path in paths)
        {
            string nameWithoutExtension = Path.GetFileNameWithoutExtension(path);
            if (excludedNames != null && System.Array.IndexOf(excludedNames, nameWithoutExtension) >= 0)
            {
                continue;
            }
            names.Add(removeExtension ? nameWithoutExtension : Path.GetFileName(path));
        }
        return names.ToArray();
    }
}
