/*
 * Asset wrapper that lets ConfigurationData be authored in the editor through the Create menu.
 */
using UnityEngine;

namespace LANNOLIX.Updater.Configuration
{
    [CreateAssetMenu(fileName = "Config", menuName = "ScriptableObjects/Configuration", order = 1)]
    public class ScriptableConfigurationData : ScriptableObject
    {
        public ConfigurationData ConfigData;
    }
}
