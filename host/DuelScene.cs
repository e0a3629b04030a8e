// Part of the host: the Duel scene. Tokens are markers 0-4 (first player, Red, lower half) and 10-14 (second player,
// Blue, upper half). Each player's objects lie on layer 10 or 11.
using System.Linq;
using Assets.Scripts.Data;
using Assets.Scripts.Game.Duel;
using Assets.Scripts.Game.Duel.Other;
using Assets.Scripts.Game.Duel.Player;
using Assets.Scripts.Game.Duel.Touch;
using Assets.Scripts.Game.Duel.UI;
using Assets.Scripts.General;
using Assets.Scripts.Gui;
using Assets.Scripts.Input;
using TouchScript.Gestures;
using UnityEngine;
using static Host.Inspector;

namespace Host
{
    internal static class DuelScene
    {
        private const float TokenRadius = 0.5f;

        public static void Build()
        {
            Scenes.BuildCommon();
            Engine.LayerNames[10] = "Player1";
            Engine.LayerNames[11] = "Player2";

            MarkerObject ingameMenuMarker;
            MenuMarkerZone menuZone = Scenes.IngameMenu(out ingameMenuMarker);
            Scenes.AddMarkerManager(Token(), ingameMenuMarker);
            Scenes.Sounds(Add<DSfxManager>(Create("SfxManager")));
            Add<DDragablePowerArbiter>(Create("DragablePowerArbiter"));

            Add<DGameManager>(Create("GameManager"), "menuMarkerZone", menuZone, "playerPrefab", Player(),
                "startingPlayerChooser", StartingPlayerChooser(), "turnIndicator", TurnIndicator());

            GameObject simulator = Create("TouchVirtualMarkerSimulator");
            Add<DTouchVirtualMarkerSimulator>(simulator, "activate", new GameObject[0]);
            // In the corners that the control centers leave free.
            Scenes.TouchSceneButtons(simulator.transform, new Vector3(6.6f, -4.3f, 0), new Vector3(-6.6f, 4.3f, 0), 2.4f);
            for (int id = 0; id < 15; id = id == 4 ? 10 : id + 1)
            {
                // The halves of the table are the players' touch areas: the first player's left, the second's right.
                float x = id < 10 ? -6.5f + 1.2f * id : 1.7f + 1.2f * (id - 10);
                // In front of the tokens, so that touches reach the virtual marker.
                GameObject marker = Create("VirtualMarker" + id, simulator.transform, new Vector3(x, id < 10 ? -2.4f : 2.4f, -1));
                Add<VirtualMarker>(marker);
                Add<CircleCollider2D>(marker, "isTrigger", true).radius = TokenRadius;
                Add<PanGesture>(marker);
                Add<DVirtualMarker>(marker, "markerId", id);
            }
        }

        private static DPlayerClass[] Classes()
        {
            return new[]
            {
                Class(DPlayerClass.Type.Attacker, 2, new BetweenFloat(0.8f, 1.2f), new BetweenFloat(), new BetweenFloat(0.4f, 0.6f)),
                Class(DPlayerClass.Type.Guard, 3, new BetweenFloat(0.4f, 0.8f), new BetweenFloat(), new BetweenFloat(0.6f, 1)),
                Class(DPlayerClass.Type.Marksman, 1.5f, new BetweenFloat(0.2f, 0.4f), new BetweenFloat(0.6f, 1), new BetweenFloat()),
                Class(DPlayerClass.Type.Ninja, 1.5f, new BetweenFloat(0.6f, 1), new BetweenFloat(), new BetweenFloat(), "jumpAwayBeforeAttack"),
                Class(DPlayerClass.Type.Spy, 1.5f, new BetweenFloat(0.4f, 0.6f), new BetweenFloat(), new BetweenFloat(0.2f, 0.4f),
                    "identifyEnemyOnMeleeAttack", "identifyEnemyOnAttacked", "identifyEnemyOnRangedSightAtBeginning", "identifyEnemyOnRangedSightAtEnd")
            };
        }

        private static DPlayerClass Class(DPlayerClass.Type type, float health, BetweenFloat melee, BetweenFloat ranged, BetweenFloat counter,
            params string[] flags)
        {
            return Prefab(type.ToString(), p =>
            {
                DPlayerClass playerClass = Add<DPlayerClass>(p, "classType", type, "className", type.ToString(),
                    "description", type + " class", "healthBaseMultiplier", health, "meleeAttackBaseMultiplier", melee,
                    "rangeAttackBaseMultiplier", ranged, "counterAttackBaseMultiplier", counter);
                foreach (string flag in flags)
                {
                    Set(playerClass, flag, true);
                }
            }).GetComponent<DPlayerClass>();
        }

        private static DPlayer Player()
        {
            DPlayerClass[] classes = Classes();
            DDragablePower power = Prefab("DragablePower", p =>
            {
                Add<BoxCollider2D>(p, "isTrigger", true).size = new Vector2(0.9f, 0.9f);
                Add<PanGesture>(p);
                Add<DDragablePower>(p, "powerDisplay", Text(p.transform, "Power", Vector3.zero),
                    "connectionLine", Add<LineRenderer>(Create("Line", p.transform)));
            }).GetComponent<DDragablePower>();

            DPlayer.Data[] players =
            {
                PlayerData("Red", "Player1", new Color(0.8f, 0.1f, 0.1f), new Color(0.9f, 0.5f, 0.5f), new Color(1, 0.8f, 0.8f)),
                PlayerData("Blue", "Player2", new Color(0.1f, 0.2f, 0.8f), new Color(0.5f, 0.6f, 0.9f), new Color(0.8f, 0.85f, 1))
            };
            return Prefab("Player", p =>
            {
                GameObject zone = Create("PreparationZone", p.transform, new Vector3(0, -2.4f, 1));
                Add<BoxCollider2D>(zone, "isTrigger", true).size = new Vector2(15, 2);
                Add<DPreparationStartZone>(zone, "priority", 1, "coloredRenderers", new Renderer[] { Add<MeshRenderer>(zone) });
                ControlCenter(p.transform, classes);

                GameObject circle = Create("MovementCircle", p.transform);
                Add<MeshRenderer>(circle).material.color = new Color(0, 1, 0, 0.5f);
                Add<DTokenMovement>(p, "currentSelectionStartPositionIndicator", Create("StartPosition", p.transform),
                    "line", Add<LineRenderer>(Create("MovementLine", p.transform)), "movementCircle", circle.transform);
                Add<DPlayer>(p, "playerData", players, "dragablePowerPrefab", power, "playerClassPrefabs", classes,
                    "keepVisibleInTouchMode", new GameObject[0]);
            }).GetComponent<DPlayer>();
        }

        private static DPlayer.Data PlayerData(string name, string layer, Color primary, Color lighter, Color lightest)
        {
            Color[] tokenColors = Enumerable.Range(0, 5).Select(i => Color.Lerp(primary, Color.white, i * 0.15f)).ToArray();
            return Set(new DPlayer.Data(), "playerName", name, "playerLayer", layer, "primaryColor", primary,
                "lighterColor", lighter, "lightestColor", lightest, "tokenColors", tokenColors);
        }

        private static void ControlCenter(Transform player, DPlayerClass[] classes)
        {
            GameObject center = Create("ControlCenter", player, new Vector3(-6.6f, -3.2f, 0));
            Transform intel = Create("Intel", center.transform, new Vector3(13.2f, 0, 0)).transform;
            DEnemyIntelLine[] intelLines = new DEnemyIntelLine[5];
            for (int i = 0; i < intelLines.Length; i++)
            {
                GameObject line = Create("IntelLine" + i, intel, new Vector3(0, 1.2f - 0.4f * i, 0));
                string[] names = { "Level", "Melee", "Ranged", "Counter", "DamageTaken" };
                TextMesh[] texts = names.Select((name, column) => Text(line.transform, name, new Vector3(0.5f * column, 0, 0))).ToArray();
                intelLines[i] = Add<DEnemyIntelLine>(line, "classSymbol", Add<SpriteRenderer>(Create("ClassSymbol", line.transform)),
                    "levelText", texts[0], "damageDealtMeleeText", texts[1], "damageDealtRangeText", texts[2],
                    "damageDealtCounterText", texts[3], "approximateDamageTakenText", texts[4]);
            }

            GameObject ninjaSwitcher = Create("NinjaSwitcher", center.transform, new Vector3(3, 0.5f, 0));
            GameObject targets = Create("Targets", ninjaSwitcher.transform);
            foreach (DPlayerClass targetClass in classes.Where(c => c.ClassType != DPlayerClass.Type.Ninja))
            {
                GameObject target = Create(targetClass.ClassName, targets.transform, new Vector3(-1.5f + (int)targetClass.ClassType, 1, 0));
                Add<SpriteRenderer>(target);
                Add<DNinjaSwitcherClass>(target, "playerClass", targetClass);
                Add<DNinjaSwitcherTarget>(target);
            }
            GameObject source = Create("Ninja", ninjaSwitcher.transform);
            Add<SpriteRenderer>(source);
            Add<CircleCollider2D>(source, "isTrigger", true).radius = 0.4f;
            Add<PanGesture>(source);
            Add<PressGesture>(source);
            Add<ReleaseGesture>(source);
            Add<DNinjaSwitcherClass>(source, "playerClass", classes.Single(c => c.ClassType == DPlayerClass.Type.Ninja));
            Add<DNinjaSwitcherDragDrop>(source, "targetContainer", targets);

            GameObject done = Scenes.Button<DTimedTouchButtonForPlayer>("Done", center.transform, new Vector3(0, -0.5f, 0), 2.4f);
            Add<DPlayerControlCenter>(center, "playerName", Text(center.transform, "PlayerName", new Vector3(0, 1.6f, 0)),
                "phaseName", Text(center.transform, "PhaseName", new Vector3(0, 1.2f, 0)),
                "phaseDescription", Text(center.transform, "PhaseDescription", new Vector3(0, 0.8f, 0)),
                "buttonDone", done.GetComponent<DTimedTouchButtonForPlayer>(),
                "logText", Text(center.transform, "Log", new Vector3(0, -1.2f, 0)),
                "intelQuad", intel, "enemyIntelLines", intelLines, "ninjaSwitchAvailable", true, "ninjaSwitcher", ninjaSwitcher);
        }

        private static MarkerObject Token()
        {
            ParticleSystem death = Prefab("Death", p => Add<ParticleSystem>(p)).GetComponent<ParticleSystem>();
            return Prefab("Token", p =>
            {
                Add<MarkerObject>(p, "possibleMarkerIds", new[] { 0, 1, 2, 3, 4, 10, 11, 12, 13, 14 }, "unique", true);
                Add<CircleCollider2D>(p).radius = TokenRadius;
                Add<Rigidbody2D>(p).isKinematic = true;

                GameObject keepClear = Create("KeepClear", p.transform);
                Add<CircleCollider2D>(keepClear, "isTrigger", true).radius = 1.2f;
                Add<MeshRenderer>(keepClear);
                Add<DKeepClearZone>(keepClear);
                InfoDisplay(p.transform);

                GameObject targets = Create("MeleeTargets", p.transform);
                GameObject attack = Scenes.Button<DTimedTouchButtonForPlayer>("Attack", targets.transform, Vector3.zero, 0.9f);
                Add<DMultiTargetRendererPlayerToken>(targets, "linePrototype", Add<LineRenderer>(Create("Line", targets.transform)),
                    "buttonPrototype", attack.GetComponent<DTimedTouchButtonForPlayer>());
                Add<DTokenMeleeAttackControl>(p, "meleeAttackCircle", Plain(p.transform, "MeleeCircle").transform,
                    "meleeAttackTargetRenderer", targets.GetComponent<DMultiTargetRendererPlayerToken>(),
                    "attackAnimationObject", Plain(p.transform, "MeleeAnimation").transform);
                Add<DTokenRangedAttackControl>(p, "targetLines", new[] { Add<LineRenderer>(Create("TargetLine", p.transform)) },
                    "targetLine2", Add<LineRenderer>(Create("TargetLine2", p.transform)),
                    "attackTargetLine", Add<LineRenderer>(Create("AttackTargetLine", p.transform)),
                    "attackAnimationObject", Plain(p.transform, "RangedAnimation").transform);
                Add<DPlayerToken>(p, "tokenIdTexts", new[] { Text(p.transform, "Id", new Vector3(0, 0, -0.1f)) },
                    "coloredRenderers", new Renderer[] { Plain(p.transform, "Face").GetComponent<Renderer>() },
                    "deathParticleSystemPrefab", death,
                    "turnStartingParticleSystem", Add<ParticleSystem>(Create("TurnStarting", p.transform)));
            }).GetComponent<MarkerObject>();
        }

        private static void InfoDisplay(Transform token)
        {
            GameObject display = Create("InfoDisplay", token, new Vector3(0, 0.7f, -0.2f));
            GameObject status = Create("Status", display.transform);
            Transform touchText = Create("TouchText", display.transform).transform;
            Add<DPlayerTokenInfoDisplay>(display, "classSymbol", Add<SpriteRenderer>(Create("ClassSymbol", display.transform)),
                "className", Text(display.transform, "ClassName", new Vector3(0, 0.3f, 0)),
                "classDescription", Text(display.transform, "ClassDescription", new Vector3(0, 0.6f, 0)),
                "statusLinePrefab", Text(status.transform, "StatusLine", Vector3.zero),
                "touchModeTextContainer", touchText,
                "touchModeClassSymbol", Add<SpriteRenderer>(Create("TouchClassSymbol", touchText)),
                "touchModeTokenNumberFriendly", Text(touchText, "TouchNumberFriendly", Vector3.zero),
                "touchModeTokenNumberEnemy", Text(touchText, "TouchNumberEnemy", Vector3.zero),
                "touchModeCircleFriendly", Plain(display.transform, "TouchCircle").GetComponent<Renderer>(),
                "nonTouchModeTargetLineEnemy", Add<LineRenderer>(Create("LineEnemy", display.transform)),
                "touchModeTargetLineEnemy", Add<LineRenderer>(Create("TouchLineEnemy", display.transform)),
                "touchModeTargetLineFriendly", Add<LineRenderer>(Create("TouchLineFriendly", display.transform)),
                "touchModeHide", new GameObject[0]);
        }

        private static DStartingPlayerChooser StartingPlayerChooser()
        {
            GameObject chooser = Create("StartingPlayerChooser", null, new Vector3(0, 0, -1));
            GameObject[] buttons =
            {
                Scenes.Button("Red starts", chooser.transform, new Vector3(-2.6f, 0.6f, 0)),
                Scenes.Button("Blue starts", chooser.transform, new Vector3(2.6f, 0.6f, 0))
            };
            return Add<DStartingPlayerChooser>(chooser,
                "buttonPlayers", buttons.Select(b => b.GetComponent<TimedTouchButton>()).ToArray(),
                "playerButtonColoredRenderers", buttons.Select(b => b.GetComponent<Renderer>()).ToArray(),
                "playerButtonTextFields", buttons.Select(b => b.transform.GetComponentInChildren<TextMesh>()).ToArray(),
                "buttonRandom", Scenes.Button("Random", chooser.transform, new Vector3(0, -0.8f, 0)).GetComponent<TimedTouchButton>());
        }

        private static DTurnIndicator TurnIndicator()
        {
            GameObject indicator = Create("TurnIndicator");
            indicator.transform.localScale = new Vector3(1, 0, 1);
            TextMesh[] placementTexts = { Text(indicator.transform, "PlacementText0", new Vector3(-4, 0, 0)),
                Text(indicator.transform, "PlacementText1", new Vector3(4, 0, 0)) };
            foreach (TextMesh text in placementTexts)
            {
                text.text = "Choose who starts";
            }
            TextMesh[] texts = { Text(indicator.transform, "Turn0", new Vector3(-6, 0, 0)), Text(indicator.transform, "Turn1", new Vector3(6, 0, 0)) };
            texts[0].text = "Red's turn";
            texts[1].text = "Blue's turn";
            return Add<DTurnIndicator>(indicator, "colorRenderer", Plain(indicator.transform, "Bar").GetComponent<Renderer>(),
                "yBorder", 4.6f, "placementTexts", placementTexts, "texts", texts, "movementEase", DG.Tweening.Ease.OutQuad);
        }

        private static TextMesh Text(Transform parent, string name, Vector3 position)
        {
            GameObject text = Create(name, parent, position);
            Add<MeshRenderer>(text);
            return Add<TextMesh>(text);
        }

        private static GameObject Plain(Transform parent, string name)
        {
            GameObject plain = Create(name, parent);
            Add<MeshRenderer>(plain);
            return plain;
        }
    }
}
