// The things along the road as their prefab files would make them, one builder each: the props that react
// to the vehicle passing or to a tap, the clouds over the trip, the ice cream truck's scoops and the
// bathtub's bubbles, the stunt ramps and airbag, a rumble strip and a pond.
using System.Collections.Generic;
using RoadTrip.Driving;
using RoadTrip.Driving.Bathtub;
using RoadTrip.Driving.IceCreamTruck;
using RoadTrip.Driving.Interactive;
using RoadTrip.Terrain;
using UnityEngine;

namespace RoadTrip.Example
{
    public static class RoadsidePrefabs
    {
        /// <summary>A balloon that pops when the vehicle comes by or it is tapped.</summary>
        public static Balloon Balloon(Transform parent, Vector2 position)
        {
            GameObject go = Prop(parent, "Balloon", position, "Idle", "Hit");
            Art.Sounds(go, "Pop");
            return Show(Add<Balloon>(go));
        }

        /// <summary>A spooky cloud that starts at the vehicle or a tap.</summary>
        public static CloudMonster CloudMonster(Transform parent, Vector2 position)
        {
            return Show(Add<CloudMonster>(Prop(parent, "Cloud Monster", position, "Idle", "Hit")));
        }

        /// <summary>A goat that starts at the vehicle or a tap.</summary>
        public static Goat Goat(Transform parent, Vector2 position)
        {
            return Show(Add<Goat>(Prop(parent, "Goat", position, "Idle", "Hit")));
        }

        /// <summary>A mole that pops up out of the moon at the vehicle or a tap.</summary>
        public static MoonMole MoonMole(Transform parent, Vector2 position)
        {
            GameObject go = Prop(parent, "Moon Mole", position, "Idle", "Hit");
            Art.Sounds(go, "PopUp");
            return Show(Add<MoonMole>(go));
        }

        /// <summary>Dandelions that puff their seeds as the vehicle goes through them.</summary>
        public static Dandelions Dandelions(Transform parent, Vector2 position)
        {
            GameObject go = Prop(parent, "Dandelions", position, "Idle", "Hit");
            GameObject seeds = Art.Child(go.transform, "Seeds");
            seeds.AddComponent<ParticleSystem>();
            seeds.AddComponent<DandelionParticles>();
            return Show(Add<Dandelions>(go));
        }

        /// <summary>A leaf hanging from a branch above the road, where it comes back after falling.</summary>
        public static LeafMove Leaf(Transform parent, Vector2 position)
        {
            GameObject branch = Art.Child(parent, "Branch");
            branch.transform.position = position;
            MelvoRo.MeshAnimator leaf = Art.Animator("Leaf", Art.Animation(1, 30), branch.transform);
            leaf.gameObject.SetActive(false);
            LeafMove move = leaf.gameObject.AddComponent<LeafMove>();
            leaf.gameObject.SetActive(true);
            return move;
        }

        /// <summary>A pigeon that takes off from the road, leaving a puff of feathers, and comes back later.</summary>
        public static Pigeon Pigeon(Transform parent, Vector2 position)
        {
            GameObject go = Prop(parent, "Pigeon", position, "None", "Idle", "Takeoff", "FlyingLoop");
            Pigeon pigeon = Add<Pigeon>(go);
            GameObject prefabs = Art.Child(go.transform, "Prefabs");
            prefabs.SetActive(false);
            Art.Set(pigeon, "m_feathersPrefab", Art.Animator("Feathers", Art.Animation(6, 30), prefabs.transform).gameObject);
            return Show(pigeon);
        }

        /// <summary>A cupcake on the road that squishes and slows the vehicle going through it.</summary>
        public static Cupcake Cupcake(Transform parent, Vector2 position)
        {
            GameObject go = Art.Child(parent, "Cupcake");
            go.SetActive(false);
            go.transform.position = position;
            BoxCollider2D trigger = go.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(2f, 2f);
            trigger.offset = new Vector2(0f, 1f);
            Cupcake cupcake = Add<Cupcake>(go);
            Art.Set(cupcake, "m_scaleRoot", Art.Animator("Cake", Art.Animation(1, 30), go.transform).gameObject);
            Art.Child(go.transform, "Crumbs").AddComponent<ParticleSystem>();
            Art.Sounds(go, "Squish");
            return Show(cupcake);
        }

        /// <summary>The clouds of the trip: the trip builder has them laid over the trip with plain and spooky clouds.</summary>
        public static CloudManager Clouds(Transform tripBuilder)
        {
            GameObject prefabs = Art.Child(tripBuilder, "Cloud Prefabs");
            prefabs.SetActive(false);
            RandomSpawnSet clouds = ScriptableObject.CreateInstance<RandomSpawnSet>();
            clouds.SpawnConfigs.Add(Cloud(Art.Animator("Cloud", Art.Animation(1, 30), prefabs.transform).gameObject));
            clouds.SpawnConfigs.Add(Cloud(CloudMonster(prefabs.transform, Vector2.zero).gameObject));

            GameObject go = Art.Child(tripBuilder, "Clouds");
            go.SetActive(false);
            CloudManager manager = Add<CloudManager>(go);
            Art.Set(manager, "m_spawnSet", clouds);
            return Show(manager);
        }

        /// <summary>The ice cream truck's scoops, thrown off the back of the vehicle, with the drops they splash into.</summary>
        public static IceCreamEmitter IceCream(Transform vehicle)
        {
            GameObject go = Art.Child(vehicle, "Ice Cream");
            go.SetActive(false);
            go.transform.localPosition = new Vector3(-1.2f, 1.6f, 0f);
            Transform scoops = Art.Child(go.transform, "Scoops").AddComponent<IceCreamPool>().transform;
            GameObject scoop = Art.Animator("Scoop", Art.Animation(1, 30), scoops).gameObject;
            scoop.AddComponent<CircleCollider2D>().radius = 0.2f;
            scoop.AddComponent<Rigidbody2D>();
            Art.Set(scoop.AddComponent<IceCream>(), "m_Colors", new[] { new Color(1f, 0.8f, 0.9f), new Color(0.5f, 0.3f, 0.2f), new Color(1f, 1f, 0.8f) });
            Transform drops = Art.Child(go.transform, "Drops").AddComponent<IceCreamDropletPool>().transform;
            GameObject drop = Art.Animator("Drop", Art.Animation(1, 30), drops).gameObject;
            drop.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Color")) { name = "Ice Cream" };
            drop.AddComponent<IceCreamDroplet>();
            Art.Sounds(go, "Spawn");
            IceCreamEmitter emitter = go.AddComponent<IceCreamEmitter>();
            go.SetActive(true);
            return emitter;
        }

        /// <summary>The bathtub's bubbles, blown from the tub of the vehicle.</summary>
        public static BathtubBubbleEmitter Bubbles(Transform vehicle)
        {
            GameObject go = Art.Child(vehicle, "Bubbles");
            go.SetActive(false);
            go.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            GameObject prefabs = Art.Child(go.transform, "Prefabs");
            prefabs.SetActive(false);
            GameObject bubble = Art.Animator("Bubble", Art.Animation(1, 30), prefabs.transform).gameObject;
            BathtubBubbleEmitter emitter = go.AddComponent<BathtubBubbleEmitter>();
            Art.Set(emitter, "m_Bubble", bubble.AddComponent<BathtubBubble>());
            go.SetActive(true);
            return emitter;
        }

        /// <summary>A stunt ramp: a side rising to the right ("Left") and one falling back down ("Right"), both road.</summary>
        public static StuntRamp StuntRamp(Transform parent, Vector2 position)
        {
            GameObject go = Art.Child(parent, "Stunt Ramp");
            go.transform.position = position;
            foreach (string side in new[] { "Left", "Right" })
            {
                GameObject ramp = Art.Child(go.transform, side);
                ramp.layer = RoadTrip.LayerMask.NameToLayer("Road");
                ramp.transform.localPosition = new Vector3(side == "Left" ? -1.5f : 1.5f, 0f, 0f);
                ramp.transform.localScale = new Vector3(side == "Left" ? 1f : -1f, 1f, 1f);
                ramp.AddComponent<PolygonCollider2D>();
                StuntRampCollider shape = ramp.AddComponent<StuntRampCollider>();
                shape.Size = new Vector2(3f, 1.5f);
                shape.ControlA = new Vector2(0.5f, 0f);
                shape.ControlB = new Vector2(0.8f, 0.5f);
                shape.UpdateCollider();
                ramp.AddComponent<StuntRamp>();
            }
            return go.GetComponentInChildren<StuntRamp>();
        }

        /// <summary>An airbag to land on: its box gives under the vehicle and the bag follows the box's height.</summary>
        public static StuntRampAirbag Airbag(Transform parent, Vector2 position)
        {
            GameObject go = Art.Child(parent, "Airbag");
            go.SetActive(false);
            go.transform.position = position;
            GameObject box = Art.Child(go.transform, "Box");
            box.layer = RoadTrip.LayerMask.NameToLayer("Road");
            box.transform.localPosition = new Vector3(0f, 0.75f, 0f);
            box.AddComponent<BoxCollider2D>().size = new Vector2(3f, 1.5f);
            box.AddComponent<StuntRampAirbagBounce>();
            Art.Sounds(box, "Bounce");
            Art.Animator("Bag", Art.Animation(1, 30), go.transform);
            StuntRampAirbag airbag = go.AddComponent<StuntRampAirbag>();
            go.SetActive(true);
            return airbag;
        }

        /// <summary>A rumble strip: a stretch of road that shakes the device when a wheel hits it.</summary>
        public static RoadVibrate RumbleStrip(Transform parent, Vector2 position)
        {
            EdgeCollider2D strip = RoadEdge.Build(parent, position, position + new Vector2(2f, 0f));
            strip.name = "Rumble Strip";
            return strip.gameObject.AddComponent<RoadVibrate>();
        }

        /// <summary>A dip in the road six units wide with a pond in it, its surface half a unit below the road.</summary>
        public static Water Pond(Transform parent, Vector2 position)
        {
            TileCurve curve = Art.Child(parent, "Pond").AddComponent<TileCurve>();
            curve.transform.position = position;
            curve.AnchorA = new Vector2(-3f, 0f);
            curve.AnchorB = new Vector2(3f, -2f);
            curve.Curve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(0.5f, 1f, 0f, 0f), new Keyframe(1f, 0f, 0f, 0f));

            GameObject prefabs = Art.Child(curve.transform, "Prefabs");
            prefabs.SetActive(false);
            GameObject splash = Art.Animator("Splash", Art.Animation(4, 30), prefabs.transform).gameObject;
            splash.AddComponent<Rigidbody2D>();

            GameObject go = Art.Child(curve.transform, "Water");
            go.SetActive(false);
            go.layer = RoadTrip.LayerMask.NameToLayer("Water");
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            Art.Sounds(go, "Splash");
            Water water = Add<Water>(go);
            water.DepthAtCenter = 1.5f;
            Art.Set(water, "m_splashPrefabs", new[] { splash });
            water.RegenerateMeshes(64);
            return Show(water);
        }

        /// <summary>A prop standing at the position, inactive, with one animation of six frames for each name.</summary>
        private static GameObject Prop(Transform parent, string name, Vector2 position, params string[] animations)
        {
            GameObject go = Art.Child(parent, name);
            go.SetActive(false);
            go.transform.position = position;
            Art.Animators(go, 6, animations);
            return go;
        }

        /// <summary>Adds a component with the values it takes when added in the editor.</summary>
        private static T Add<T>(GameObject go) where T : Component
        {
            T component = go.AddComponent<T>();
            EngineLoop.Send(component, "Reset");
            return component;
        }

        /// <summary>Shows a prop built while hidden, as the scene brings it in.</summary>
        private static T Show<T>(T component) where T : Component
        {
            component.gameObject.SetActive(true);
            return component;
        }

        private static SpawnableConfig Cloud(GameObject prefab)
        {
            var config = new SpawnableConfig();
            Art.Set(config, "m_prefab", prefab);
            Art.Set(config, "m_width", 1f);
            Art.Set(config, "m_allowScaling", true);
            return config;
        }
    }
}
