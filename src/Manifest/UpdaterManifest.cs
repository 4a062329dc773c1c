/*
 * Describes an update: a compressed artifact and background images, each given as a URL with an
 * MD5, plus release notes keyed by string.
 */
using System.Collections.Generic;

namespace LANNOLIX.Updater.Manifest
{
    public class UpdaterManifest
    {
        public class AssetInfo
        {
            public string Url;
            public string MD5;
        };

        public AssetInfo CompressedArtifact;
        public List<AssetInfo> BackgroundImages;
        public Dictionary<string, string> ReleaseNotes;
    }
}
