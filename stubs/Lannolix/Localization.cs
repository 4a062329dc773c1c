// Replacement for the maker's localization library: strings by id from the current language's data file.
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;

namespace LANNOLIX.Localization
{
    public class LocalizationManager
    {
        private static LocalizationManager instance;

        private readonly string currentLanguage = "en";
        private readonly Dictionary<string, string> strings;

        private LocalizationManager()
        {
            TextAsset data = Resources.Load<TextAsset>("Localization/" + currentLanguage);
            strings = data != null ? JsonConvert.DeserializeObject<Dictionary<string, string>>(data.text) : new Dictionary<string, string>();
        }

        public static LocalizationManager Instance => instance ?? (instance = new LocalizationManager());

        public string GetCurrentLanguage() => currentLanguage;

        public string GetString(string id)
        {
            if (strings.TryGetValue(id, out string value))
            {
                return value;
            }
            Debug.LogWarning("No localized string for id: " + id);
            return id;
        }
    }

    /// <summary>
    /// Shows text on its object's TMP_Text: directly, by id, or by id with format arguments.
    /// </summary>
    public class LocText : MonoBehaviour
    {
        private TMP_Text Text => GetComponent<TMP_Text>();

        public void SetTextDirect(string text)
        {
            Text.text = text;
        }

        public void SetTextByID(string id)
        {
            Text.text = LocalizationManager.Instance.GetString(id);
        }

        public void SetTextByIDFormat(string id, params object[] args)
        {
            Text.text = string.Format(LocalizationManager.Instance.GetString(id), args);
        }
    }
}
