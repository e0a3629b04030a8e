// Part of the host: the scenes, built in code from the project's components in place of the engine's scene files.
// Art is a blank placeholder: no sprite images, no sound data, default fonts. The camera shows 17.8 x 10 world units.
using System.Reflection;
using Assets.Scripts.Audio;
using Assets.Scripts.General;
using Assets.Scripts.Gui;
using Assets.Scripts.Helper;
using Assets.Scripts.Input;
using TouchScript;
using TouchScript.Gestures;
using UnityEngine;
using static Host.Inspector;

namespace Host
{
    public static class Scenes
    {
        /// <summary>
        /// The id of the menu marker, in the menu and in the games.
        /// </summary>
        public const int MenuMarkerId = 50;

        public static readonly string[] Games = { "FingerFlicking", "Duel", "Spaceship" };

        /// <summary>
        /// The UDP port on which the scenes' TUIO clients listen.
        /// </summary>
        public static int TuioPort = 3333;

        public static void Register()
        {
            Engine.RegisterScene("Menu", BuildMenu);
            Engine.RegisterScene("FingerFlicking", FingerFlickingScene.Build);
            Engine.RegisterScene("Duel", DuelScene.Build);
            Engine.RegisterScene("Spaceship", SpaceshipScene.Build);
        }

        private static void BuildMenu()
        {
            BuildCommon();
            GameObject menuMarker = Prefab("MenuMarker", prefab =>
            {
                Add<MarkerObject>(prefab, "possibleMarkerIds", new[] { MenuMarkerId }, "unique", true);
                GameObject buttons = Create("Buttons", prefab.transform);
                for (int i = 0; i < Games.Length; i++)
                {
                    for (int version = 0; version < 2; version++)
                    {
                        string label = Games[i] + (version == 1 ? " (touch)" : string.Empty);
                        GameObject button = Button(label, buttons.transform, new Vector3(-2.6f + 2.6f * i, 1.6f + 1.3f * version, 0));
                        Add<MainMenuMarkerButton>(button, "sceneName", Games[i], "touchVersion", version == 1);
                    }
                }
                Add<MenuMarker>(prefab, "visibleObjectsWhenLyingStill", new[] { buttons });
            });
            MarkerObject menuMarkerObject = menuMarker.GetComponent<MarkerObject>();
            AddMarkerManager(menuMarkerObject);
            Add<MenuMarkerZone>(Create("MenuMarkerZone"), "markers", new[] { menuMarkerObject });
        }

        /// <summary>
        /// What every scene holds: the camera, the application's persistent objects and the managers.
        /// </summary>
        internal static void BuildCommon(int touchLayers = -1)
        {
            GameObject camera = Create("Main Camera", null, new Vector3(0, 0, -10));
            Add<Camera>(camera).backgroundColor = Color.black;

            GameObject touchManagerPrefab = Prefab("TouchManager", p => Add<TouchManager>(p, "tuioPort", TuioPort, "layerMask", (LayerMask)touchLayers));
            Add<ApplicationManager>(Create("ApplicationManager"), "touchManagerPrefab", touchManagerPrefab.GetComponent<TouchManager>());
            Add<GeneralGameSettings>(Create("GeneralGameSettings"));
            Add<TouchManager>(Create("TouchManager"), "tuioPort", TuioPort, "layerMask", (LayerMask)touchLayers);

            GameObject managers = Create("Managers");
            Add<GeneralConstants>(managers);
            Add<VisualSettings>(managers, "fontDefault", new Font { name = "Arial" });
            Add<Settings>(managers);
            Add<ScreenManager>(managers);
            Add<GuiManager>(managers);
            GameObject overlay = Create("Overlay", managers.transform, new Vector3(0, 0, -1));
            Add<MeshRenderer>(overlay).material.color = new Color(0, 0, 0, 0.6f);
            Add<Overlay>(managers, "overlay", overlay);
        }

        /// <summary>
        /// The marker manager, fed by the TUIO tracker, with its error labels and the indicator of a
        /// persistent marker that is continuously lost.
        /// </summary>
        internal static MarkerManager AddMarkerManager(params MarkerObject[] markerPrefabs)
        {
            GameObject managerObject = Create("MarkerManager");
            TuioMarkerManagerFeed feed = Add<TuioMarkerManagerFeed>(managerObject, "port", TuioPort);
            GameObject notRecognized = Prefab("MarkerNotRecognized", prefab =>
            {
                Add<TextMesh>(prefab).text = "Marker not recognized";
                Add<MeshRenderer>(prefab);
            });
            return Add<MarkerManager>(managerObject, "feed", feed, "markerPrefabs", markerPrefabs,
                "persistentMarkerContinuouslyNotRecognizedPrefab", notRecognized,
                "unknownMarkerIdErrorObjectPrefab", ErrorLabel("UnknownMarkerIdError"),
                "duplicateUniqueMarkerErrorObjectPrefab", ErrorLabel("DuplicateUniqueMarkerError"),
                "notAcceptedMarkerErrorObjectPrefab", ErrorLabel("NotAcceptedMarkerError"));
        }

        /// <summary>
        /// The in-game menu marker: once it lies still, its buttons restart the game or go back to
        /// the menu. Its zone pauses the game manager while the marker lies on the table.
        /// </summary>
        internal static MenuMarkerZone IngameMenu(out MarkerObject markerPrefab)
        {
            GameObject prefab = Prefab("IngameMenuMarker", p =>
            {
                Add<MarkerObject>(p, "possibleMarkerIds", new[] { MenuMarkerId }, "unique", true);
                GameObject buttons = Create("Buttons", p.transform);
                GameObject restart = Button("Restart", buttons.transform, new Vector3(-1.4f, 1.6f, 0));
                GameObject menu = Button("Menu", buttons.transform, new Vector3(1.4f, 1.6f, 0));
                Add<MenuMarker>(p, "visibleObjectsWhenLyingStill", new[] { buttons });
                Add<IngameMenuMarker>(p, "restartButton", restart.GetComponent<TimedTouchButton>(),
                    "menuButton", menu.GetComponent<TimedTouchButton>());
            });
            markerPrefab = prefab.GetComponent<MarkerObject>();
            return Add<MenuMarkerZone>(Create("MenuMarkerZone"), "markers", new[] { markerPrefab });
        }

        /// <summary>
        /// A named placeholder sound.
        /// </summary>
        internal static AudioClipWithVolume Sound(string name)
        {
            return Set(new AudioClipWithVolume(), "clip", new AudioClip { name = name });
        }

        /// <summary>
        /// Gives each sound of a sound manager a named placeholder clip, two for a list.
        /// </summary>
        internal static void Sounds(Component sfxManager)
        {
            foreach (FieldInfo field in sfxManager.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (field.FieldType == typeof(AudioClipWithVolume))
                {
                    field.SetValue(sfxManager, Sound(field.Name));
                }
                else if (field.FieldType == typeof(AudioClipWithVolume[]))
                {
                    field.SetValue(sfxManager, new[] { Sound(field.Name + "0"), Sound(field.Name + "1") });
                }
            }
        }

        private static MarkerErrorObject ErrorLabel(string name)
        {
            return Prefab(name, prefab => Add<MarkerErrorObject>(prefab, "alwaysShowDebugInfo", true, "anchor", UnityHelper.AnchorCenter))
                .GetComponent<MarkerErrorObject>();
        }

        /// <summary>
        /// The touch version's way to restart the game or go back to the menu, where the in-game menu
        /// marker can't be read: buttons under the touch simulator, which stands down in the marker version.
        /// </summary>
        internal static void TouchSceneButtons(Transform simulator, Vector3 restart, Vector3 menu, float width)
        {
            Add<TouchButtonSceneChange>(Button<TimedTouchButton>("Restart", simulator, restart, width), "targetScene", string.Empty);
            Add<TouchButtonSceneChange>(Button<TimedTouchButton>("Menu", simulator, menu, width), "targetScene", "Menu");
        }

        /// <summary>
        /// A timed touch button with its face and its label.
        /// </summary>
        internal static GameObject Button(string label, Transform parent, Vector3 position)
        {
            return Button<TimedTouchButton>(label, parent, position, 2.4f);
        }

        internal static GameObject Button<T>(string label, Transform parent, Vector3 position, float width) where T : TimedTouchButton
        {
            GameObject button = Create(label, parent, position);
            Add<MeshRenderer>(button);
            Add<BoxCollider2D>(button, "isTrigger", true).size = new Vector2(width, 1.1f);
            Add<PressGesture>(button);
            Add<ReleaseGesture>(button);
            Add<T>(button);
            GameObject text = Create("Label", button.transform, new Vector3(0, 0, -0.1f));
            Add<TextMesh>(text).text = label;
            Add<MeshRenderer>(text);
            return button;
        }
    }
}
