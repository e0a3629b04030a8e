// Part of the host: the FingerFlicking scene. Tokens are markers 0-3 (first player) and 10-13 (second player).
// In the touch version, physical tokens fly on layer 8, which passes through the score areas of layer 0 and the tokens
// of layer 9; touches reach neither layer, only the zones and the tokens' handles.
using Assets.Scripts.Data;
using Assets.Scripts.Game.FingerFlicking;
using Assets.Scripts.General;
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Input;
using TouchScript.Gestures;
using UnityEngine;
using static Host.Inspector;

namespace Host
{
    internal static class FingerFlickingScene
    {
        private const int TouchPhysicsLayer = 8;
        private const int TokenLayer = 9;
        private const float TokenRadius = 0.4f;

        public static void Build()
        {
            Scenes.BuildCommon(~(1 << TouchPhysicsLayer | 1 << TokenLayer));
            Engine.LayerNames[TouchPhysicsLayer] = "TouchPhysics";
            Engine.LayerNames[TokenLayer] = "Tokens";
            Physics2D.IgnoreLayerCollision(0, TouchPhysicsLayer);
            Physics2D.IgnoreLayerCollision(TokenLayer, TouchPhysicsLayer);

            MarkerObject ingameMenuMarker;
            MenuMarkerZone menuZone = Scenes.IngameMenu(out ingameMenuMarker);
            FPlayerToken token = Token();
            Scenes.AddMarkerManager(token.GetComponent<MarkerObject>(), ingameMenuMarker);
            Add<FPlayingFieldZone>(Create("PlayingFieldZone"), "priority", 1);
            Scenes.Sounds(Add<FSfxManager>(Create("SfxManager")));

            GameObject manager = Create("GameManager");
            Add<SelectiveMarkerManagerFailStateReporter>(manager);
            Add<FGameManager>(manager, "menuMarkerZone", menuZone, "playerPrefab", Player(), "playerTokenPrefab", token,
                "scoreAreaPrefab", ScoreArea(),
                "scoreAreaCount", Set(new BetweenInt(), "from", 3, "to", 4),
                "scoreAreaScore", Set(new BetweenInt(), "from", 1, "to", 5),
                "scoreAreaRadius", new BetweenFloat(0.6f, 1.2f),
                "scoresStartPosition", new Vector2(0.02f, 0.02f));

            GameObject simulator = Create("TouchVirtualMarkerSimulator");
            Add<FTouchVirtualMarkerSimulator>(simulator, "touchPlayerZonePrefab", TouchPlayerZone(),
                "touchTokenInteractivePrefab", TouchTokenInteractive(), "touchTokenPhysicalPrefab", TouchTokenPhysical());
            // In the bands that no score area reaches, between them and the start fields.
            Scenes.TouchSceneButtons(simulator.transform, new Vector3(-5.9f, 4.4f, 0), new Vector3(5.9f, 4.4f, 0), 1.8f);
            foreach (int side in new[] { -1, 1 })
            {
                GameObject edge = Create("Edge", null, new Vector3(0, side * 5.2f, 0));
                edge.layer = TouchPhysicsLayer;
                Add<BoxCollider2D>(edge, "isTrigger", true).size = new Vector2(20, 0.4f);
            }
        }

        private static FPlayerToken Token()
        {
            return Prefab("Token", p =>
            {
                p.layer = TokenLayer;
                Add<MarkerObject>(p, "possibleMarkerIds", new[] { 0, 1, 2, 3, 10, 11, 12, 13 }, "unique", true);
                Add<CircleCollider2D>(p).radius = TokenRadius;
                Add<Rigidbody2D>(p).isKinematic = true;
                Renderer face = Add<MeshRenderer>(Create("Face", p.transform));
                GameObject lyingStill = Create("LyingStill", p.transform);
                Add<MeshRenderer>(lyingStill);
                Add<FPlayerToken>(p, "radius", TokenRadius, "coloredRenderers", new[] { face }, "lyingStillIndicator", lyingStill,
                    "pulseLifetimeByScore", 0.1f, "pulseRateByScore", 1f, "pulseSizeByScore", 0.1f,
                    "disabledIndicator", Label(p.transform, "Disabled", "disabled"),
                    "penalizedIndicator", Label(p.transform, "Penalized", "penalized"),
                    "pulseParticleSystem", Add<ParticleSystem>(Create("Pulse", p.transform)));
            }).GetComponent<FPlayerToken>();
        }

        private static GameObject Label(Transform parent, string name, string text)
        {
            GameObject label = Create(name, parent, new Vector3(0, 0, -0.1f));
            Add<TextMesh>(label).text = text;
            Add<MeshRenderer>(label);
            return label;
        }

        private static FPlayer Player()
        {
            FPlayerStartField startField = Prefab("StartField", p =>
            {
                Add<FPlayerStartField>(p, "coloredRenderer", Add<MeshRenderer>(Create("Field", p.transform, new Vector3(0, 0, 1))));
            }).GetComponent<FPlayerStartField>();
            FPlayer.Data[] players =
            {
                Set(new FPlayer.Data(), "playerName", "Red", "primaryColor", new Color(0.8f, 0.1f, 0.1f),
                    "lighterColor", new Color(0.9f, 0.5f, 0.5f), "lightestColor", new Color(1, 0.8f, 0.8f)),
                Set(new FPlayer.Data(), "playerName", "Blue", "primaryColor", new Color(0.1f, 0.2f, 0.8f),
                    "lighterColor", new Color(0.5f, 0.6f, 0.9f), "lightestColor", new Color(0.8f, 0.85f, 1))
            };
            return Prefab("Player", p => Add<FPlayer>(p, "startFieldPrefab", startField, "playerData", players)).GetComponent<FPlayer>();
        }

        private static FScoreArea ScoreArea()
        {
            return Prefab("ScoreArea", p =>
            {
                Add<CircleCollider2D>(p).isTrigger = true;
                GameObject circle = Create("Circle", p.transform, new Vector3(0, 0, 0.5f));
                TextMesh[] texts = new TextMesh[2];
                for (int i = 0; i < 2; i++)
                {
                    texts[i] = Add<TextMesh>(Create("Score" + i, p.transform, new Vector3(0, 0, -0.1f)));
                    texts[i].transform.localRotation = Quaternion.Euler(0, 0, i == 0 ? -90 : 90);
                    Add<MeshRenderer>(texts[i].gameObject);
                }
                Add<FScoreArea>(p, "representation", circle.transform, "coloredRenderers", new Renderer[] { Add<MeshRenderer>(circle) },
                    "textMeshes", texts);
            }).GetComponent<FScoreArea>();
        }

        private static FTouchPlayerZone TouchPlayerZone()
        {
            return Prefab("TouchPlayerZone", p =>
            {
                Add<BoxCollider2D>(p).isTrigger = true;
                Add<TapGesture>(p);
                GameObject wall = Create("Wall", p.transform);
                wall.layer = TouchPhysicsLayer;
                GameObject feeler = Create("Feeler", p.transform);
                feeler.layer = TouchPhysicsLayer;
                Add<BoxCollider2D>(feeler).isTrigger = true;
                Add<FTouchPlayerZone>(p, "borderWidth", new Vector2(0.5f, 0.5f), "zoneWallCollider2D", Add<BoxCollider2D>(wall),
                    "zoneFeelerTriggerContainer", Add<TriggerContainer2D>(feeler));
            }).GetComponent<FTouchPlayerZone>();
        }

        private static FTouchTokenInteractive TouchTokenInteractive()
        {
            return Prefab("TouchTokenInteractive", p =>
            {
                Add<CircleCollider2D>(p, "isTrigger", true).radius = TokenRadius;
                Add<FlickGesture>(p);
                Add<PanGesture>(p);
                Add<LongPressGesture>(p);
                Add<TapGesture>(p);
                Add<ReleaseGesture>(p);
                Add<FTouchTokenInteractive>(p);
                GameObject moveable = Label(p.transform, "Moveable", "move");
                Add<FTouchTokenInteractiveFlick>(p, "forceMultiplier", 3f, "moveableIndicator", moveable);
                moveable.SetActive(false);
            }).GetComponent<FTouchTokenInteractive>();
        }

        private static FTouchTokenPhysical TouchTokenPhysical()
        {
            return Prefab("TouchTokenPhysical", p =>
            {
                p.layer = TouchPhysicsLayer;
                Add<CircleCollider2D>(p).radius = TokenRadius;
                Add<Rigidbody2D>(p).drag = 1.5f;
                Add<VirtualMarkerPhysical>(p);
                Add<FTouchTokenPhysical>(p);
            }).GetComponent<FTouchTokenPhysical>();
        }
    }
}
