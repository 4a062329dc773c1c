// Replacement for the maker's build library: the version info read from its data file.
using UnityEngine;

namespace LANNOLIX.Build
{
    public class GameVersionInfo : ScriptableObject
    {
        private static GameVersionInfo _instance;

        public static GameVersionInfo instance => _instance ?? (_instance = Resources.Load<GameVersionInfo>("GameVersionInfo"));

        public string bundleProductName;
        public string appDisplayVersion;
        public string appChangeVersion;
        public ServerEnvironment activeServerEnv;
        public bool DevelopmentBuild;

        public class ServerEnvironment
        {
            public string envName;
        }
    }
}
