using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The save store under Application.persistentDataPath. Names are relative ("User07",
/// "User_0/Level/Map"). A file gets FILE_EXTENSION on disk, so a file and a folder of the same name
/// ("Level" and "Level/") live side by side.
/// </summary>
public static class FileIO
{
    public const string FILE_EXTENSION = ".sav";
    public const string TEMP_DIRECTORY_SUFFIX = ".tmp";

    static string GetFilePath(string _name) => Path.Combine(Application.persistentDataPath, _name + FILE_EXTENSION);

    static string GetDirectoryPath(string _name) => Path.Combine(Application.persistentDataPath, _name);

    static void CreateParentDirectory(string _path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path));
    }

    /// <summary>
    /// _allowMissing: a missing file gives null instead of throwing. _ignoreError: a file that
    /// cannot be read is logged and gives null, so a start-up read never stops the game.
    /// </summary>
    public static string Load(string _name, bool _allowMissing = false, bool _ignoreError = false)
    {
        string path = GetFilePath(_name);
        if (_allowMissing && !File.Exists(path))
        {
            return null;
        }
        try
        {
            return File.ReadAllText(path);
        }
        catch (Exception e) when (_ignoreError)
        {
            Debug.LogException(e);
            return null;
        }
    }

    public static void Save(string _name, string _text)
    {
        string path = GetFilePath(_name);
        CreateParentDirectory(path);
        File.WriteAllText(path, _text);
    }

    /// <summary>
    /// A missing file gives null.
    /// </summary>
    public static byte[] LoadBytes(string _name)
    {
        string path = GetFilePath(_name);
        return File.Exists(path) ? File.ReadAllBytes(path) : null;
    }

    public static void SaveBytes(string _name, byte[] _bytes)
    {
        string path = GetFilePath(_name);
        CreateParentDirectory(path);
        File.WriteAllBytes(path, _bytes);
    }

    public static bool CheckFileExists(string _name) => File.Exists(GetFilePath(_name));

    public static bool CheckDirectoryExists(string _name) => Directory.Exists(GetDirectoryPath(_name));

    /// <summary>
    /// Deletes the folder and everything in it; a missing folder is left as it is. The file of the
    /// same name is not touched.
    /// </summary>
    public static void DeleteDirectory(string _name)
    {
        string path = GetDirectoryPath(_name);
        if (Directory.Exists(path))
        {
            Directory.Delete(path, true);
        }
    }

    public static void MoveDirectory(string _from, string _to)
    {
        string to = GetDirectoryPath(_to);
        CreateParentDirectory(to);
        Directory.Move(GetDirectoryPath(_from), to);
    }

    /// <summary>
    /// Total bytes of all files under the folder, 0 when it does not exist.
    /// </summary>
    public static long GetDirectorySize(string _name)
    {
        var dir = new DirectoryInfo(GetDirectoryPath(_name));
        if (!dir.Exists)
        {
            return 0;
        }
        return dir.EnumerateFiles("*", SearchOption.AllDirectories).Sum(a => a.Length);
    }

    /// <summary>
    /// Writes a whole save folder into a fresh temporary folder through _saveFunc (which gets the
    /// temporary name), then swaps it in place of the old one. The old save stays whole until the
    /// new one is complete; a write that fails leaves only the temporary folder behind.
    /// </summary>
    public static IEnumerable<Progress> SaveDirectory(string _name, Func<string, IEnumerable<Progress>> _saveFunc)
    {
        string tempName = _name + TEMP_DIRECTORY_SUFFIX;
        DeleteDirectory(tempName);
        Directory.CreateDirectory(GetDirectoryPath(tempName));
        foreach (Progress p in _saveFunc(tempName))
        {
            yield return p;
        }
        DeleteDirectory(_name);
        MoveDirectory(tempName, _name);
    }
}
