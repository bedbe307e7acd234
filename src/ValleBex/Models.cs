/*
 * Data classes for version, update file, launcher and server details. VersionInfo groups an update
 * file list, launcher info and a servers map. ApiResponse wraps a single ServerInfo under its
 * response property. LocalVersion keeps game and launcher version strings.
 */
using System.Collections.Generic;

namespace ValleBex
{
    public class UpdateFileInfo
    {
        public string url { get; set; }
        public string path { get; set; }
    }

    public class LauncherInfo
    {
        public string version { get; set; }
        public string url { get; set; }
    }
    
    public class ServerInfo
    {
        public string name { get; set; }
        /// <summary>
        /// This is the current player count, read together with maxplayers.
        /// </summary>
        public int numplayers { get; set; }
        public int maxplayers { get; set; }
        public bool status { get; set; }
        public string connect { get; set; }
    }

    public class ApiResponse
    {
        public ServerInfo response { get; set; }
    }

    public class ServerData
    {
        public string id { get; set; }
        public string name { get; set; }
        public string monitoring_url { get; set; }
    }

    public class VersionInfo
    {
        public string version { get; set; }
        public UpdateFileInfo[] files { get; set; }
        public LauncherInfo launcher { get; set; }
        
        /// <summary>
        /// Servers are keyed by string to a string value, separate from the ServerData shape.
        /// </summary>
        public Dictionary<string, string> servers { get; set; }
    }

    // Класс для локального хранения версий
    public class LocalVersion
    {
        public string GameVersion { get; set; }
        public string LauncherVersion { get; set; }
    }
}
