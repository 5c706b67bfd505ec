// Stand-in for the NativeShare plug-in (the OS share sheet): keeps and prints what it was asked to share.
using System;
using System.Collections.Generic;
using System.IO;

public static class NativeShare
{
    /// <summary>
    /// Every share asked for, oldest first.
    /// </summary>
    public static readonly List<(string Path, string Text, string Subject)> Shared = new List<(string Path, string Text, string Subject)>();

    /// <summary>
    /// A folder the files to share are written to.
    /// </summary>
    public static string GetSharablePath()
    {
        string path = Path.Combine(Path.GetTempPath(), "MagicLens-NativeShare");
        Directory.CreateDirectory(path);
        return path;
    }

    public static void ShareImage(string path, string text, string subject)
    {
        Shared.Add((path, text, subject));
        Console.WriteLine("NativeShare: share image {0} text \"{1}\" subject \"{2}\"", path, text, subject);
    }
}
