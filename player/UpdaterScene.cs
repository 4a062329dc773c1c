// Stands in for the updater's scene file: its objects, serialized references, prefabs and button wiring.
using System.Collections.Generic;
using System.Reflection;
using LANNOLIX.Localization;
using LANNOLIX.NetworkSystem;
using LANNOLIX.Updater.Analytics;
using LANNOLIX.Updater.Components;
using LANNOLIX.Updater.Components.ReleaseNotes;
using LANNOLIX.Updater.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LANNOLIX.Updater.Player
{
    /// <summary>
    /// Assembles in code the object tree a scene file would hold, filling private serialized fields
    /// by name through Set, and maps console words to the buttons that AddButton registers.
    /// </summary>
    public class UpdaterScene
    {
        /// <summary>
        /// The scene's values that differ from machine to machine.
        /// </summary>
        public class Settings
        {
            /// <summary>
            /// Read from settings.json by Program; these values end up in the private fields of the
            /// analytics manager and the network handler.
            /// </summary>
            public string AnalyticsKey;
            public string AnalyticsUri;
            public string ConnectivityUrl;
        }

        /// <summary>
        /// Keyed by lowercase name: AddButton stores Play under play, and Type looks each typed
        /// word up here.
        /// </summary>
        private readonly Dictionary<string, Button> buttons = new Dictionary<string, Button>();

        /// <summary>
        /// The scene's root, built inactive so that the caller can change the scene before it starts.
        /// </summary>
        public GameObject Root { get; private set; }
        /// <summary>
        /// Loaded from the Resources folder under the name Config; it is null when no such asset
        /// exists, and the Updater then has no configuration.
        /// </summary>
        public ScriptableConfigurationData Config { get; private set; }

        public static UpdaterScene Build(Settings settings)
        {
            var scene = new UpdaterScene();
            GameObject root = scene.Root = new GameObject("Updater");
            // Kept inactive while the tree is assembled; RunFrame skips behaviours on inactive
            // objects, so none of them starts before the caller activates Root.
            root.SetActive(false);

            scene.Config = Resources.Load<ScriptableConfigurationData>("Config");
            Set(root.AddComponent<Updater>(), "configuration", scene.Config);
            Set(root.AddComponent<AnalyticsManager>(), "_dataDogKey", settings.AnalyticsKey, "_dataDogUri", settings.AnalyticsUri);
            Set(root.AddComponent<NetworkHandler>(), "connectivityCheckUrl", settings.ConnectivityUrl);
            root.AddComponent<ResolutionController>();
            root.AddComponent<DontDestroyOnLoad>();

            GameObject prefabs = Child("Prefabs", root);
            // The template objects sit under an inactive holder, so they are never updated or
            // shown themselves.
            prefabs.SetActive(false);
            LineItem lineItemPrefab = Text("LineItem", prefabs).gameObject.AddComponent<LineItem>();
            // Text added the TMP_Text to this same object on the line above, so GetComponent finds
            // it.
            Set(lineItemPrefab, "lineItemText", lineItemPrefab.GetComponent<TMP_Text>());
            GameObject notesSectionPrefab = Child("NotesSection", prefabs);
            Set(notesSectionPrefab.AddComponent<NotesSection>(), "headerText", Text("Header", notesSectionPrefab), "lineItemPrefab", lineItemPrefab);
            LineItem supportInfoPrefab = Text("SupportInfo", prefabs).gameObject.AddComponent<LineItem>();

            GameObject window = Child("Window", root);
            GameObject background = Child("Background", window);
            Set(background.AddComponent<MarketingArtView>(), "rawImage", background.AddComponent<RawImage>(),
                "canvas", background.AddComponent<CanvasGroup>(), "textures", new List<Texture>());

            GameObject meter = Child("Meter", window);
            Set(meter.AddComponent<MeterController>(), "animator", meter.AddComponent<Animator>(),
                "sliderTransform", Child("Slider", meter).transform, "progressLocText", LocText("Percentage", meter));

            GameObject errorPopup = Child("ErrorPopup", window);
            errorPopup.SetActive(false);
            Set(errorPopup.AddComponent<ErrorPopup>(), "title", LocText("ErrorTitle", errorPopup), "message", LocText("ErrorMessage", errorPopup));

            GameObject notes = Child("ReleaseNotes", window);
            var notesView = notes.AddComponent<ReleaseNotesView>();
            // The button is registered under notes, so typing notes clicks it, and each click
            // calls ReleaseButtonClicked on the view.
            Button notesButton = scene.AddButton("Notes", notes);
            notesButton.onClick.AddListener(notesView.ReleaseButtonClicked);
            GameObject notesCanvas = Child("NotesCanvas", notes);
            // This one transform serves as both contentTransform and contentRectTransform below.
            RectTransform content = (RectTransform)Child("Content", notesCanvas).transform;
            // The icons and label hang under the button object, and the covers hang under the
            // notes object itself; every name given here must match a field of ReleaseNotesView,
            // because Set looks each one up by reflection.
            Set(notesView, "releaseNotesButton", notesButton, "versionText", Text("NotesVersion", notesCanvas),
                "dateText", Text("NotesDate", notesCanvas), "contentTransform", content, "contentRectTransform", content,
                "notesSectionPrefab", notesSectionPrefab.GetComponent<NotesSection>(), "supportInfoPrefab", supportInfoPrefab,
                "backIcon", Child("BackIcon", notesButton.gameObject).AddComponent<Image>(),
                "forwardIcon", Child("ForwardIcon", notesButton.gameObject).AddComponent<Image>(),
                "textRectTransform", Child("Label", notesButton.gameObject).transform,
                "leftCoverRectTransform", Child("LeftCover", notes).transform,
                "rightCoverImage", Child("RightCover", notes).AddComponent<Image>(),
                "notesCanvas", notesCanvas.AddComponent<CanvasGroup>(), "openNotesCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));

            // GetComponent here fetches the components added earlier to the background, popup and
            // meter, so this wiring has to come after them; the three buttons are registered for
            // typing as play, retry and support.
            Set(window.AddComponent<UpdaterComponent>(), "statusLocText", LocText("Status", window), "releaseNotesView", notesView,
                "playButton", scene.AddButton("Play", window), "retryButton", scene.AddButton("Retry", window),
                "supportButton", scene.AddButton("Support", window), "marketingArtView", background.GetComponent<MarketingArtView>(),
                "errorPopup", errorPopup.GetComponent<ErrorPopup>(), "meterController", meter.GetComponent<MeterController>());

            GameObject connectivity = Child("ConnectivityCheck", window);
            GameObject warning = Child("ConnectivityWarning", connectivity);
            warning.SetActive(false);
            // The warning is a hidden child of the check object and is handed to that object's
            // component.
            Set(connectivity.AddComponent<ConnectivityCheck>(), "connectivityWarning", warning);

            Text("AppVersion", window).gameObject.AddComponent<AppVersionText>();

            GameObject logo = Child("Logo", window);
            logo.AddComponent<Image>();
            // Only an en entry is given, which is the language that the localization manager
            // reports.
            Set(logo.AddComponent<LocalizedImage>(), "localizedSprites", new List<LocalizedImage.LocalizedSprite>
            {
                new LocalizedImage.LocalizedSprite() { languageKey = "en", assetPath = "Images/logo_en" }
            });

            return scene;
        }

        /// <summary>
        /// Clicks the button of that name when it is interactable; "quit" quits.
        /// </summary>
        public void Type(string line)
        {
            // Trimmed and lowercased, so " Play " matches the key play.
            string name = line.Trim().ToLowerInvariant();
            // Checked before the lookup, so quit works without any button of that name.
            if (name == "quit")
            {
                Application.Quit();
            }
            else if (!buttons.TryGetValue(name, out Button button))
            {
                // Any unknown word, including an empty line, prints the list of accepted words.
                System.Console.WriteLine("[player] type play, retry, support, notes or quit");
            }
            else if (button.interactable)
            {
                button.onClick.Invoke();
            }
            else
            {
                System.Console.WriteLine($"[player] {button.name} is off");
            }
        }

        private Button AddButton(string name, GameObject parent)
        {
            // A second button with the same lowercase name replaces the first one in the map.
            return buttons[name.ToLowerInvariant()] = Child(name, parent).AddComponent<Button>();
        }

        private static GameObject Child(string name, GameObject parent)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child;
        }

        private static TMP_Text Text(string name, GameObject parent) => Child(name, parent).AddComponent<TMP_Text>();

        /// <summary>
        /// LocText reads the TMP_Text on its own object, so Text adds that component first, on the
        /// same object.
        /// </summary>
        private static LocText LocText(string name, GameObject parent) => Text(name, parent).gameObject.AddComponent<LocText>();

        /// <summary>
        /// Sets serialized fields as the scene file would: pairs of field name and value.
        /// </summary>
        private static void Set(object component, params object[] fieldsAndValues)
        {
            for (int i = 0; i < fieldsAndValues.Length; i += 2)
            {
                // GetField finds instance fields of any visibility on the runtime type. An unknown
                // name gives null, so SetValue throws NullReferenceException; a non-string name
                // throws InvalidCastException, and an odd count of arguments reads past the
                // array's end.
                component.GetType().GetField((string)fieldsAndValues[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .SetValue(component, fieldsAndValues[i + 1]);
            }
        }
    }
}
