// Part of the host: the Spaceship scene. Ships are markers 20-21, parts 30-35. Player entities lie on layer 12, enemies
// on 13, their projectiles on 14 and 15; projectiles pass through their own side. The range feelers of the repairer
// and of the enemy's rockets lie on layers 16 and 17 and meet only the player's entities; each carries a rigidbody of its
// own, so that only its trigger container hears of what enters it.
using System;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Data;
using Assets.Scripts.Game.Spaceship;
using Assets.Scripts.Game.Spaceship.Module;
using Assets.Scripts.Game.Spaceship.Movement;
using Assets.Scripts.Game.Spaceship.Player;
using Assets.Scripts.Game.Spaceship.UI;
using Assets.Scripts.Game.Spaceship.VirtualTouchMarker;
using Assets.Scripts.General;
using Assets.Scripts.Gui;
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Input;
using TouchScript.Gestures;
using UnityEngine;
using static Host.Inspector;

namespace Host
{
    /// <summary>
    /// Builds the Spaceship scene in code. Each helper hands a setup callback to Prefab and returns
    /// a component of the result, and Add takes alternating field names and values for the
    /// component it adds.
    /// </summary>
    public static class SpaceshipScene
    {
        /// <summary>
        /// Build copies six layer names into Engine.LayerNames starting at PlayerLayer, so these
        /// six numbers must stay consecutive and in the order of that names array.
        /// </summary>
        private const int PlayerLayer = 12;
        private const int EnemyLayer = 13;
        private const int PlayerProjectileLayer = 14;
        private const int EnemyProjectileLayer = 15;
        private const int FeelerLayer = 16;
        private const int EnemyFeelerLayer = 17;

        /// <summary>
        /// SSpawnManager's debug switches: number keys set the escalation level, and the wave times are written to
        /// files in logs/ when the scene ends.
        /// </summary>
        public static bool DebugMode;

        /// <summary>
        /// Runs in order: common scene setup, layer names and collision rules, settings and sounds,
        /// menu and marker manager, then entity prefabs, game manager, enemy waves and finally the
        /// eight touch-driven virtual markers.
        /// </summary>
        public static void Build()
        {
            // Touches pass through the range feelers.
            Scenes.BuildCommon(~(1 << FeelerLayer | 1 << EnemyFeelerLayer));
            string[] layers = { "PlayerEntities", "EnemyEntities", "PlayerProjectiles", "EnemyProjectiles", "Feelers", "EnemyFeelers" };
            // The names land at indices 12 to 17, matching the layer constants.
            layers.CopyTo(Engine.LayerNames, PlayerLayer);
            // These pairs never collide: each side's entities and its own projectiles (12-14,
            // 13-15), and projectiles with each other (14-15, 14-14, 15-15). As a result, a
            // projectile can only meet an entity of the other side.
            foreach (int[] pair in new[] { new[] { 12, 14 }, new[] { 13, 15 }, new[] { 14, 15 }, new[] { 14, 14 }, new[] { 15, 15 } })
            {
                Physics2D.IgnoreLayerCollision(pair[0], pair[1]);
            }
            // Both feeler layers are cut off from the default layer, the enemy layer, both
            // projectile layers and both feeler layers, including each with itself. This leaves
            // layer 12 among the game's layers.
            foreach (int layer in new[] { 0, 13, 14, 15, 16, 17 })
            {
                Physics2D.IgnoreLayerCollision(FeelerLayer, layer);
                Physics2D.IgnoreLayerCollision(EnemyFeelerLayer, layer);
            }

            Add<SGameSettings>(Create("GameSettings"));
            Gradient shieldColors = new Gradient { keys = new[] { new Color(0.3f, 0.6f, 1), new Color(0.6f, 1, 1) } };
            Add<SConstants>(Create("Constants"), "representationShieldColorGradient", shieldColors);
            Scenes.Sounds(Add<SSfxManager>(Create("SfxManager")));

            MarkerObject ingameMenuMarker;
            // IngameMenu hands back both the zone and the menu marker. The marker goes to the
            // marker manager, and the zone goes to SGameManager below.
            MenuMarkerZone menuZone = Scenes.IngameMenu(out ingameMenuMarker);
            Scenes.AddMarkerManager(Ship(), Part(), ingameMenuMarker);
            Add<SPlayingFieldZone>(Create("PlayingFieldZone"), "priority", 1);

            // A single explosion prefab serves the part entities, enemies and every projectile.
            ParticleSystem explosion = Prefab("Explosion", p => Add<ParticleSystem>(p)).GetComponent<ParticleSystem>();
            // A single player shot prefab on layer 14, shared by the Shooter part.
            SProjectile shot = Projectile("Shot", PlayerProjectileLayer, explosion);
            // The order matters: the simulator below takes elements 0 and 3, Laser and Shooter, as
            // its rotatable parts, so reordering this array changes which parts rotate.
            SEntity[] partEntities =
            {
                PartEntity("Laser", explosion, e => Laser(e)),
                PartEntity("Shield", explosion, e => Add<SShield>(e, "delay", 2f)),
                PartEntity("Repairer", explosion, e => Add<SRepairer>(e, "delay", 2f, "rangeTriggerContainer", Feeler(e.transform, 2.5f),
                    "distanceRenderer", Add<MeshRenderer>(Create("Range", e.transform)))),
                PartEntity("Shooter", explosion, e => Shooter(e, shot, 1f))
            };

            GameObject startButton = Scenes.Button("Start", null, Vector3.zero);
            Add<SStartGameButton>(startButton);
            GameObject manager = Create("GameManager");
            Add<SelectiveMarkerManagerFailStateReporter>(manager);
            // The game manager gets the menu zone, the four part prefabs, the drag prefab and the
            // start button, all built above.
            Add<SGameManager>(manager, "menuMarkerZone", menuZone, "spaceshipPartEntities", partEntities,
                "dragableSpaceshipPartEntityPrefab", Dragable(), "startGameButtonObject", startButton);
            // Builds the enemy prefabs and the wave list on a SpawnManager object of their own.
            Spawner(explosion);

            GameObject simulator = Create("TouchVirtualMarkerSimulator");
            Add<STouchVirtualMarkerSimulator>(simulator, "spaceshipConnectionLineColor", new Gradient { keys = new[] { Color.green, Color.red } },
                "rotatableSpaceshipParts", new[] { partEntities[0], partEntities[3] });
            // In the left corners, away from the palettes and the start button.
            Scenes.TouchSceneButtons(simulator.transform, new Vector3(-7.2f, -4.3f, 0), new Vector3(-7.2f, 4.3f, 0), 2.4f);
            // Filled during the first two loop passes, before any part marker asks for its ship's
            // body.
            Rigidbody2D[] ships = new Rigidbody2D[2];
            // Creates eight markers. Passes 0 and 1 make the ship markers, ids 20 and 21. Passes 2
            // to 7 give 28 + i, which is ids 30 to 35. These match the ids accepted by Ship and
            // Part.
            for (int i = 0; i < 8; i++)
            {
                int id = i < 2 ? 20 + i : 28 + i;
                // Ships sit at x -3 and 3. Parts 2-4 get x -4.5, -3 and -1.5 at y 1.5, centered
                // above the left ship. Parts 5-7 get the extra 1.5 and land at x 1.5, 3 and 4.5 at
                // y -1.5, centered below the right ship.
                Vector3 position = i < 2 ? new Vector3(-3 + 6 * i, 0, -1) : new Vector3(-4.5f + 1.5f * (i - 2) + (i < 5 ? 0 : 1.5f), i < 5 ? 1.5f : -1.5f, -1);
                GameObject marker = Create("VirtualMarker" + id, simulator.transform, position);
                Rigidbody2D body = Add<Rigidbody2D>(marker, "isKinematic", true);
                Add<VirtualMarkerPhysical>(marker);
                if (i < 2)
                {
                    ships[i] = body;
                }
                else
                {
                    Add<LineRenderer>(marker);
                    // Joins parts 2-4 to ship 0 and parts 5-7 to ship 1 with a distance of 2.5,
                    // the same radius as a part's Unassigned trigger.
                    Add<DistanceJoint2D>(marker, "connectedBody", ships[i < 5 ? 0 : 1], "distance", 2.5f);
                }
                GameObject touchArea = Create("TouchArea", marker.transform);
                // The touch area has a 0.6 trigger radius and reacts to both pan and rotate
                // gestures. SVirtualMarker receives it as its ui.
                Add<CircleCollider2D>(touchArea, "isTrigger", true).radius = 0.6f;
                Add<MeshRenderer>(touchArea);
                Add<PanGesture>(touchArea);
                Add<RotateGesture>(touchArea);
                Add<SVirtualMarker>(marker, "markerId", id, "ui", touchArea.transform);
            }
        }

        /// <summary>
        /// The ship prefab accepts markers 20 and 21. Its entity is a child object of the player
        /// faction with no explosion, a max shield of 3 and a radius of 0.6.
        /// </summary>
        private static MarkerObject Ship()
        {
            return Prefab("Spaceship", p =>
            {
                Add<MarkerObject>(p, "possibleMarkerIds", new[] { 20, 21 }, "unique", true);
                Entity(Create("SpaceshipEntity", p.transform), SEntityFaction.Player, null, 3, 0.6f);
                Add<SSpaceship>(p);
            }).GetComponent<MarkerObject>();
        }

        private static MarkerObject Part()
        {
            return Prefab("SpaceshipPart", p =>
            {
                // Enumerable.Range(30, 6) yields ids 30 through 35.
                Add<MarkerObject>(p, "possibleMarkerIds", Enumerable.Range(30, 6).ToArray(), "unique", true);
                Add<CircleCollider2D>(p, "isTrigger", true).radius = 0.4f;
                Add<Rigidbody2D>(p, "isKinematic", true);
                GameObject unassigned = Create("Unassigned", p.transform);
                // The Unassigned child's 2.5 trigger is much wider than the part's own 0.4 one.
                // Its two labels show "drag a part here" and "not ready".
                Add<CircleCollider2D>(unassigned, "isTrigger", true).radius = 2.5f;
                Add<SUnassignedSpaceshipPart>(unassigned, "lineRendererPrototype", Add<LineRenderer>(Create("Line", unassigned.transform)),
                    "representationEmpty", Label(unassigned.transform, "Empty", "drag a part here"),
                    "representationNotFinished", Label(unassigned.transform, "NotFinished", "not ready"));
                Add<SSpaceshipPart>(p);
            }).GetComponent<MarkerObject>();
        }

        private static GameObject Label(Transform parent, string name, string text)
        {
            // Sits 0.6 below its parent, at z -0.1.
            GameObject label = Create(name, parent, new Vector3(0, -0.6f, -0.1f));
            Add<MeshRenderer>(label);
            Add<TextMesh>(label).text = text;
            return label;
        }

        /// <summary>
        /// Makes the object an entity with a round representation; it carries its own rigidbody, so that it hears its
        /// triggers.
        /// </summary>
        private static SEntity Entity(GameObject entity, SEntityFaction faction, ParticleSystem explosion, int maxShield, float radius)
        {
            // The faction picks the layer, and the representation copies it. The trigger lives on
            // the representation, and a collider takes part in collisions by its own object's
            // layer.
            entity.layer = faction == SEntityFaction.Player ? PlayerLayer : EnemyLayer;
            GameObject representation = Create("Representation", entity.transform);
            representation.layer = entity.layer;
            Add<CircleCollider2D>(representation, "isTrigger", true).radius = radius;
            Add<MeshRenderer>(representation);
            // The body sits on the entity rather than on the representation. The representation's
            // trigger collider therefore attaches to this parent body.
            Add<Rigidbody2D>(entity, "isKinematic", true);
            return Add<SEntity>(entity, "representation", representation.transform, "faction", faction,
                "particleSystemExplosionPrefab", explosion, "maxShield", maxShield);
        }

        /// <summary>
        /// The prefab is named "SpaceshipPartEntity" plus the kind. It is a player entity with a
        /// max shield of 2 and a radius of 0.4; the callback then adds the part's own behaviour.
        /// </summary>
        private static SEntity PartEntity(string kind, ParticleSystem explosion, Action<GameObject> module)
        {
            return Prefab("SpaceshipPartEntity" + kind, p =>
            {
                Entity(p, SEntityFaction.Player, explosion, 2, 0.4f);
                module(p);
            }).GetComponent<SEntity>();
        }

        private static Transform Muzzle(GameObject entity)
        {
            // Placed 0.6 along the entity's local x axis.
            return Create("Muzzle", entity.transform, new Vector3(0.6f, 0, 0)).transform;
        }

        private static void Laser(GameObject entity)
        {
            // The default BetweenFloat gives an extra initial delay range of 0 to 0. The hit mask
            // covers enemies and enemy projectiles.
            Add<SLaser>(entity, "muzzle", Muzzle(entity), "laserLine", Add<LineRenderer>(Create("LaserLine", entity.transform)),
                "targetLine", Add<LineRenderer>(Create("TargetLine", entity.transform)), "extraInitialDelay", new BetweenFloat(),
                "hitMask", (LayerMask)(1 << EnemyLayer | 1 << EnemyProjectileLayer),
                "particleSystemTarget", Add<ParticleSystem>(Create("Target", entity.transform)));
        }

        private static void Shooter(GameObject entity, SProjectile projectile, float delay)
        {
            // Unlike the laser's, this target line is a plain child object with no LineRenderer.
            Add<SShooter>(entity, "projectilePrefab", projectile, "muzzle", Muzzle(entity), "targetLine", Create("TargetLine", entity.transform),
                "delay", delay);
        }

        private static SProjectile Projectile(string name, int layer, ParticleSystem explosion, bool rocket = false)
        {
            return Prefab(name, p =>
            {
                p.layer = layer;
                Add<CircleCollider2D>(p, "isTrigger", true).radius = 0.15f;
                Add<Rigidbody2D>(p, "isKinematic", true);
                if (rocket)
                {
                    // Rockets get a feeler of radius 3 on the enemy feeler layer, a speed of 3 and
                    // a turn speed of 90. Other projectiles just move forward at 6.
                    Add<SProjectileRocket>(p, "rangeTriggerContainer", Feeler(p.transform, 3, EnemyFeelerLayer), "speed", 3f, "turnSpeed", 90f);
                }
                else
                {
                    Add<SMoveForwardConstantly>(p, "speed", 6f);
                }
                Add<SProjectile>(p, "removalBorderOffset", 1f, "particleSystemExplosionPrefab", explosion);
            }).GetComponent<SProjectile>();
        }

        /// <summary>
        /// A range feeler on a layer of its own that meets only the player's entities.
        /// </summary>
        private static TriggerContainer2D Feeler(Transform parent, float radius, int layer = FeelerLayer)
        {
            // Takes FeelerLayer unless a layer is given; rockets pass EnemyFeelerLayer.
            GameObject feeler = Create("Range", parent);
            feeler.layer = layer;
            Add<CircleCollider2D>(feeler, "isTrigger", true).radius = radius;
            Add<Rigidbody2D>(feeler, "isKinematic", true);
            return Add<TriggerContainer2D>(feeler);
        }

        private static SDragableSpaceshipPartEntity Dragable()
        {
            return Prefab("DragableSpaceshipPartEntity", p =>
            {
                // A 1 by 1 trigger box with its own kinematic body and a pan gesture.
                Add<BoxCollider2D>(p, "isTrigger", true).size = new Vector2(1, 1);
                Add<Rigidbody2D>(p, "isKinematic", true);
                Add<PanGesture>(p);
                Add<SDragableSpaceshipPartEntity>(p, "connectionLine", Add<LineRenderer>(Create("Line", p.transform)));
            }).GetComponent<SDragableSpaceshipPartEntity>();
        }

        private static SEnemy Enemy(string name, ParticleSystem explosion, int maxShield, int score, Action<GameObject> movement)
        {
            return Prefab(name, p =>
            {
                // Every enemy has a radius of 0.4 as an entity and 0.5 as SEnemy, and turns toward
                // the player at 60. The callback adds the movement and any weapon.
                Entity(p, SEntityFaction.Enemy, explosion, maxShield, 0.4f);
                Add<SEnemy>(p, "radius", 0.5f, "score", score);
                Add<STurnTowardsPlayer>(p, "turnSpeed", 60f);
                movement(p);
            }).GetComponent<SEnemy>();
        }

        private static void Spawner(ParticleSystem explosion)
        {
            // Chasers and swarmers have a max shield of 0 and give 10 and 5 points. Jumpers fire
            // enemy shots every 2 with shield 1 for 25 points. Launchers fire rockets every 3 with
            // shield 1 for 30 points.
            SEnemy chaser = Enemy("Chaser", explosion, 0, 10, e => Add<SMoveForwardConstantly>(e, "speed", 1.5f));
            SEnemy swarmer = Enemy("Swarmer", explosion, 0, 5, e => Add<SEnemySwarmer>(e, "speed", 2f));
            SProjectile enemyShot = Projectile("EnemyShot", EnemyProjectileLayer, explosion);
            SEnemy jumper = Enemy("Jumper", explosion, 1, 25, e =>
            {
                Add<SEnemyJumper>(e, "speed", 6f, "initialTurnTime", new BetweenFloat(0, 1));
                Shooter(e, enemyShot, 2);
            });
            SProjectile rocket = Projectile("Rocket", EnemyProjectileLayer, explosion, true);
            SEnemy launcher = Enemy("RocketLauncher", explosion, 1, 30, e =>
            {
                Add<SRotateConstantly>(e, "rotationSpeed", new BetweenFloat(20, 40), "canMirror", true);
                Shooter(e, rocket, 3);
            });

            // Wave and Group are non-public nested types of SSpawnManager. They are therefore
            // found by reflection, created through Activator.CreateInstance with nonPublic set to
            // true, and filled by Set with name and value pairs.
            Type waveType = typeof(SSpawnManager).GetNestedType("Wave", BindingFlags.NonPublic);
            Type groupType = typeof(SSpawnManager).GetNestedType("Group", BindingFlags.NonPublic);
            Func<float, SEnemy[], Array> groups = (radius, enemies) =>
            {
                // An empty enemy list gives an empty group array. Otherwise there is exactly one
                // group, for example radius 1 with three swarmers.
                Array array = Array.CreateInstance(groupType, enemies.Length > 0 ? 1 : 0);
                if (enemies.Length > 0)
                {
                    array.SetValue(Set(Activator.CreateInstance(groupType, true), "radius", radius, "enemies", enemies), 0);
                }
                return array;
            };
            Func<string, int, float, SEnemy[], Array, object> wave = (label, level, delay, enemies, group) =>
                Set(Activator.CreateInstance(waveType, true), "label", label, "level", level, "delayAfterSpawning", delay,
                    "enemies", enemies, "groups", group);
            // Five waves, at levels 0, 0, 1, 2 and 2. Only "Swarm" and "Jumpers and swarm" carry a
            // group.
            object[] waves =
            {
                wave("Two chasers", 0, 6, new[] { chaser, chaser }, groups(0, new SEnemy[0])),
                wave("Swarm", 0, 6, new SEnemy[0], groups(1, new[] { swarmer, swarmer, swarmer })),
                wave("Jumper", 1, 8, new[] { jumper, chaser }, groups(0, new SEnemy[0])),
                wave("Jumpers and swarm", 2, 10, new[] { jumper, jumper }, groups(1, new[] { swarmer, swarmer, swarmer })),
                wave("Rocket launcher", 2, 10, new[] { launcher, chaser }, groups(0, new SEnemy[0]))
            };
            // The waves are moved from object[] into an array typed as Wave, which the waves field
            // receives.
            Array waveArray = Array.CreateInstance(waveType, waves.Length);
            Array.Copy(waves, waveArray, waves.Length);
            // The difficulty curve runs linearly from 0.5 at 0 to 1 at 1. DebugMode feeds both
            // debug switches.
            Add<SSpawnManager>(Create("SpawnManager"), "waves", waveArray, "difficultyLevelCurve", AnimationCurve.Linear(0, 0.5f, 1, 1),
                "debugMode", DebugMode, "debugModeTimeBalancing", DebugMode);
        }
    }
}
