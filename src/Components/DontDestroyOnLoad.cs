/*
 * Keeps the GameObject it is attached to alive across scene loads.
 */
using UnityEngine;

namespace LANNOLIX.Updater.Components
{
    public class DontDestroyOnLoad : MonoBehaviour
    {
        void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
