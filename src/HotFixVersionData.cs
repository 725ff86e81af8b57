/*
 * Serializable data shapes for versioning a downloadable game assembly: a game-version and version
 * pair, a manifest with one pair per platform, a result of a domain check, a stored record with
 * the raw version file bytes, and a config of path pieces and download URLs.
 */
using System;
using UnityEngine;
using Utility;

[Serializable]
public class HotFixVersionData
{
    public HotFixVersion Version;
    public byte[] VersionFile;
    public string Domain;
}

[Serializable]
public class HotFixVersion
{
    public string GameVersion;
    public string Version;
}

[Serializable]
public class HotFixVersionManifest
{
    public HotFixVersion Android;
    public HotFixVersion iOS;
}

[Serializable]
public class CheckHotFixDomain
{
    public bool IsDownLoadHotFixFile;
    public string Domain;
    public HotFixVersion RemoteHotFixVersion;
}

[Serializable]
public class HotFixConfig
{
    public Utility.Environment Environment;
    public string PersistentDataPath = Application.persistentDataPath;
    public string RootPath = "HotFix";
    public string Platform = "Android";
    public string HotFixFolder = "HotUpdate";
    public string HotFixFile = "Game.dll";
    public string HotFixVersionFile = "HotFixVersion.text";
    public string VersionsFile = "versions.json";

    /// <summary>
    /// Each entry pairs an integer type with a URL.
    /// </summary>
    public System.Collections.Generic.List<ListData> DownloadURLs;

    [Serializable]
    public class ListData
    {
        public int type;
        public string url;
    }
}
