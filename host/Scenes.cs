// Part of the host: the scenes, built in code from the project's components in place of the engine's scene files.
// Art is a blank placeholder: no sprite images, no sound data, default fonts.
using Assets.Scripts.General;
using Assets.Scripts.Gui;
using TouchScript;
using UnityEngine;
using static Host.Inspector;

namespace Host
{
    public static class Scenes
    {
        /// <summary>
        /// The UDP port on which the scenes' TUIO clients listen.
        /// </summary>
        public static int TuioPort = 3333;

        public static void Register()
        {
            Engine.RegisterScene("Menu", BuildMenu);
        }

        private static void BuildMenu()
        {
            BuildCommon();
        }

        /// <summary>
        /// What every scene holds: the camera, the application's persistent objects and the managers.
        /// </summary>
        private static void BuildCommon()
        {
            GameObject camera = Create("Main Camera", null, new Vector3(0, 0, -10));
            Add<Camera>(camera).backgroundColor = Color.black;

            GameObject touchManagerPrefab = Prefab("TouchManager", p => Add<TouchManager>(p, "tuioPort", TuioPort));
            Add<ApplicationManager>(Create("ApplicationManager"), "touchManagerPrefab", touchManagerPrefab.GetComponent<TouchManager>());
            Add<GeneralGameSettings>(Create("GeneralGameSettings"));
            Add<TouchManager>(Create("TouchManager"), "tuioPort", TuioPort);

            GameObject managers = Create("Managers");
            Add<GeneralConstants>(managers);
            Add<VisualSettings>(managers, "fontDefault", new Font { name = "Arial" });
            Add<Settings>(managers);
            Add<ScreenManager>(managers);
            Add<GuiManager>(managers);
            GameObject overlay = Create("Overlay", managers.transform, new Vector3(0, 0, -1));
            Add<Overlay>(managers, "overlay", overlay);
        }
    }
}
