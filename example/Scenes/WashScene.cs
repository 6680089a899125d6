// The car wash as its scene file would make it: the story's vehicle hanging on its spring over the
// floor, the sponge in its bucket, the nozzle on its hook with its hose, the sparkle, the prefabs of the
// dirt, soap bubbles, water drops and their pops and splashes, and a camera.
using System.Linq;
using CalterelFX;
using RoadTrip.Core;
using RoadTrip.Driving;
using RoadTrip.PitStop.Wash;
using SolsaRel.Scenes;
using UnityEngine;

namespace RoadTrip.Example
{
    public static class WashScene
    {
        private const float FloorY = -3f;

        public static void Build()
        {
            Build(Program.Reference("driving"));
        }

        /// <summary>The scene, going on to the given scene once the car is clean.</summary>
        public static void Build(SceneReference autoExitScene)
        {
            WashSceneController controller = Prefabs.PitStopRoot<WashSceneController>("Wash", autoExitScene, 3f);
            GameObject root = controller.gameObject;
            Prefabs.Camera(root.transform);

            // The prefabs the scene spawns from, kept out of the scene as prefab files are.
            Transform prefabs = new GameObject("Wash Prefabs").transform;
            prefabs.gameObject.SetActive(false);

            GameObject floor = Art.Child(root.transform, "Floor");
            floor.transform.localPosition = new Vector3(0f, FloorY - 0.5f, 0f);
            floor.AddComponent<BoxCollider2D>().size = new Vector2(14f, 1f);
            Art.Set(controller, "m_floorCollider", floor.GetComponent<BoxCollider2D>());
            Art.Set(controller, "m_floorY", FloorY);
            Art.Set(controller, "m_dirtSplatPrefabs", new[] { Dirt(prefabs, "Dirt Splat A"), Dirt(prefabs, "Dirt Splat B") });
            Art.Set(controller, "m_dirtSplatScaleRange", new Vector2(0.3f, 0.4f));
            Art.Set(controller, "m_dirtSplatCountMin", 20);
            Art.Set(controller, "m_dirtSplatCountMax", 30);
            Art.Set(controller, "m_dragBounds", new Bounds(new Vector3(-1f, -2f, 0f), new Vector3(4f, 3f, 0f)));

            GameObject vehicles = Art.Child(root.transform, "Vehicles");
            vehicles.transform.localPosition = new Vector3(-1f, FloorY, 0f);
            vehicles.AddComponent<VehicleMultiplexer>();
            foreach (VehicleType type in System.Enum.GetValues(typeof(VehicleType)).Cast<VehicleType>().Skip(1))
            {
                Vehicle(vehicles.transform, type);
            }

            MelvoRo.MeshAnimator sparkle = Art.Animator("Sparkle", Art.Animation(10, 30), root.transform);
            sparkle.transform.localPosition = new Vector3(-1f, FloorY + 1f, -2f);
            sparkle.gameObject.AddComponent<Sparkle>();

            Art.Set(controller, "m_sponge", Sponge(root.transform, prefabs));
            WashNozzle nozzle = Nozzle(root.transform, prefabs);
            Art.Set(controller, "m_nozzle", nozzle);

            GameObject hoseEnd = Art.Child(root.transform, "Hose End");
            hoseEnd.transform.localPosition = new Vector3(6.5f, FloorY, -1f);
            GameObject hose = Art.Child(root.transform, "Hose");
            hose.transform.localPosition = new Vector3(0f, 0f, -1f);
            WashHose washHose = hose.AddComponent<WashHose>();
            Art.Set(washHose, "m_nozzleAttach", nozzle.HoseAttach);
            Art.Set(washHose, "m_endAttach", hoseEnd);
            Art.Set(washHose, "m_curveResolution", 8f);
            Art.Set(washHose, "m_thickness", 0.1f);
            Art.Set(washHose, "m_sampleHoseSegment", Blank(hose.transform, "Sample Segment", 0.1f));
            Art.Set(washHose, "m_sampleHoseJoint", Blank(hose.transform, "Sample Joint", 0.1f));

            Watch.Add(root, "dirt left", () => controller.SpawnedDirtSplats == null ? "none yet" : controller.SpawnedDirtSplats.Count.ToString());
            root.SetActive(true);
        }

        /// <summary>
        /// The washing vehicle: the driving vehicle hung by a spring from a fixed point above it, with the
        /// mask of its body that dirt and soap stick to.
        /// </summary>
        private static void Vehicle(Transform parent, VehicleType type)
        {
            GameObject go = Art.Child(parent, type.ToString());
            go.SetActive(false);
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
            VehicleController vehicle = VehiclePrefab.Build(go.transform, type);
            // In the wash the car floats weightless on its spring, swaying without turning over.
            vehicle.Rigidbody.constraints = RigidbodyConstraints2D.FreezeRotation;
            vehicle.Rigidbody.gravityScale = 0f;
            // With their wheel scripts off, the wheels ride on the body as their joints hold them.
            foreach (VehicleWheel wheel in vehicle.GetComponentsInChildren<VehicleWheel>())
            {
                wheel.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            }

            GameObject mask = Art.Child(vehicle.transform, "Mask");
            mask.AddComponent<VehicleMask>();
            mask.AddComponent<MeshFilter>().sharedMesh = new Mesh
            {
                vertices = new[] { new Vector3(-1.5f, 0.2f, 0f), new Vector3(1.5f, 0.2f, 0f), new Vector3(1.5f, 1.6f, 0f), new Vector3(-1.5f, 1.6f, 0f) },
                triangles = new[] { 0, 2, 1, 0, 3, 2 },
            };
            mask.AddComponent<MeshRenderer>();

            // The spring holds the roof where it stands, the wheels resting on the floor.
            SpringJoint2D spring = go.AddComponent<SpringJoint2D>();
            spring.connectedBody = vehicle.Rigidbody;
            spring.anchor = new Vector2(0f, 1.6f);
            spring.connectedAnchor = new Vector2(0f, 1.6f);
            spring.distance = 0f;
            spring.frequency = 2f;
            spring.dampingRatio = 0.5f;

            Art.Set(go.AddComponent<WashingVehicle>(), "m_vehicleType", type);
            go.SetActive(true);
        }

        /// <summary>The sponge resting in its bucket, with the soap bubbles it leaves and their pops.</summary>
        private static WashSponge Sponge(Transform root, Transform prefabs)
        {
            GameObject bucket = Art.Child(root, "Bucket");
            bucket.transform.localPosition = new Vector3(4f, FloorY + 0.5f, -1f);
            GameObject go = Blank(bucket.transform, "Sponge", 0.8f, 0.5f);
            go.SetActive(false);
            AudioSet(go, "Pick Up Sponge", "Scrub Loop", "Drop Sponge", "Pop");

            GameObject bubble = Blank(prefabs, "Soap Bubble", 1f);
            WashSoapBubble soap = bubble.AddComponent<WashSoapBubble>();
            Art.Set(soap, "m_cleaningScale", 4f);
            Art.Set(soap, "m_waterSpeed", 1f);
            Art.Set(soap, "m_damping", 0.5f);
            Art.Set(soap, "m_maxDurationRange", new Vector2(3f, 5f));
            GameObject pop = Art.Child(prefabs, "Soap Bubble Pop");
            pop.AddComponent<ParticleSystem>();

            WashSponge sponge = go.AddComponent<WashSponge>();
            Art.Set(sponge, "m_soapBubblePrefab", bubble);
            Art.Set(sponge, "m_soapBubbleEmissionRate", 5f);
            Art.Set(sponge, "m_bubblePoolSize", 40);
            Art.Set(sponge, "m_soapBubbleScaleRange", new Vector2(0.4f, 0.5f));
            Art.Set(sponge, "m_soapBubbleDripRate", 1f);
            Art.Set(sponge, "m_soapBubblePopPrefab", pop);
            Art.Set(sponge, "m_cleanValue", 0.5f);
            go.SetActive(true);
            return sponge;
        }

        /// <summary>The nozzle hanging on its hook, pointing down, with its water drops and splashes.</summary>
        private static WashNozzle Nozzle(Transform root, Transform prefabs)
        {
            GameObject hook = Art.Child(root, "Nozzle Hook");
            hook.transform.localPosition = new Vector3(5.5f, 0f, -1f);
            GameObject go = Blank(hook.transform, "Nozzle", 0.3f, 0.8f);
            go.SetActive(false);
            GameObject output = Art.Child(go.transform, "Output");
            output.transform.localPosition = new Vector3(0f, -0.4f, 0f);
            GameObject attach = Art.Child(go.transform, "Hose Attach");
            attach.transform.localPosition = new Vector3(0f, 0.4f, 0f);
            AudioSet(go, "Pick Up", "Spray Loop");

            GameObject drop = Blank(prefabs, "Water Drop", 0.05f);
            drop.AddComponent<Rigidbody2D>();
            Art.Set(drop.AddComponent<WashWaterDrop>(), "m_cleanValue", 0.1f);
            GameObject splash = Art.Child(prefabs, "Water Splash");
            splash.AddComponent<ParticleSystem>();

            WashNozzle nozzle = go.AddComponent<WashNozzle>();
            Art.Set(nozzle, "m_hoseAttach", attach);
            Art.Set(nozzle, "m_outputOffset", output);
            Art.Set(nozzle, "m_waterSprayRate", 20f);
            Art.Set(nozzle, "m_waterDropPrefab", drop);
            Art.Set(nozzle, "m_waterDropPoolSize", 30);
            Art.Set(nozzle, "m_waterSpraySpeed", 4f);
            Art.Set(nozzle, "m_waterSplashPrefab", splash);
            Art.Set(nozzle, "m_waterSplashPoolSize", 10);
            go.SetActive(true);
            return nozzle;
        }

        /// <summary>A dirt splat: one blank unit square whose colour fades as it is cleaned.</summary>
        private static GameObject Dirt(Transform prefabs, string name)
        {
            GameObject go = Blank(prefabs, name, 1f);
            go.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default")) { name = name };
            go.AddComponent<WashDirtSplat>();
            return go;
        }

        /// <summary>An object showing one blank box of the given size centred on it.</summary>
        private static GameObject Blank(Transform parent, string name, float width, float height = -1f)
        {
            Vector3 half = new Vector3(width, height < 0f ? width : height, 0f) * 0.5f;
            GameObject go = Art.Child(parent, name);
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name, vertices = new[] { -half, half } };
            go.AddComponent<MeshRenderer>();
            return go;
        }

        /// <summary>Named sounds, each a silent clip; those named Loop loop.</summary>
        private static void AudioSet(GameObject go, params string[] keys)
        {
            foreach (JalteTra.AudioSetElement element in Art.Sounds(go, keys).Elements.Where(element => element.Key.EndsWith("Loop")))
            {
                element.PlaybackMode = JalteTra.AudioSetElementPlaybackMode.Loop;
            }
        }

        /// <summary>A finger put down at the first world point, moved through the others, each over the seconds given, and lifted.</summary>
        public static void Drag(float secondsPerLeg, params Vector3[] path)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(secondsPerLeg / EngineLoop.FrameTime));
            EngineLoop.SetTouch(0, Camera.main.WorldToScreenPoint(path[0]), UnityEngine.TouchPhase.Began);
            EngineLoop.Step();
            for (int leg = 1; leg < path.Length; leg++)
            {
                for (int i = 1; i <= frames; i++)
                {
                    EngineLoop.SetTouch(0, Camera.main.WorldToScreenPoint(Vector3.Lerp(path[leg - 1], path[leg], (float)i / frames)), UnityEngine.TouchPhase.Moved);
                    EngineLoop.Step();
                }
            }
            EngineLoop.SetTouch(0, Camera.main.WorldToScreenPoint(path[path.Length - 1]), UnityEngine.TouchPhase.Ended);
            EngineLoop.Step();
        }

        /// <summary>Back and forth across the car's body, row by row from the roof down.</summary>
        public static Vector3[] Rows(Bounds body, int rows)
        {
            return Enumerable.Range(0, rows)
                .SelectMany(row =>
                {
                    float y = Mathf.Lerp(body.max.y, body.min.y, (row + 0.5f) / rows);
                    return row % 2 == 0 ? new[] { new Vector3(body.min.x, y), new Vector3(body.max.x, y) } : new[] { new Vector3(body.max.x, y), new Vector3(body.min.x, y) };
                })
                .ToArray();
        }

        /// <summary>
        /// Scrubs the car with the sponge, taps the sponge to sweep it across by itself, then rinses with
        /// the hose, until every splat is gone, and runs until the scene has gone on.
        /// </summary>
        public static void Play()
        {
            WashSceneController scene = Object.FindObjectOfType<WashSceneController>();
            EngineLoop.RunUntil(() => scene.SpawnedDirtSplats != null);
            Bounds body = scene.CurrentWashingVehicle.MaskCollider.bounds;
            Vector3 hose = scene.Nozzle.Position;

            for (int round = 0; round < 5 && scene.SpawnedDirtSplats.Count > 0; round++)
            {
                Program.Print("scrub the car with the sponge, then the dirt left on it");
                Vector3[] dirt = scene.SpawnedDirtSplats.Select(splat => splat.Transform.position).OrderBy(position => position.x).ToArray();
                Drag(0.4f, new[] { scene.Sponge.Position }.Concat(Rows(body, 4)).Concat(dirt).ToArray());
                EngineLoop.RunUntil(() => scene.Sponge.Transform.localPosition.sqrMagnitude < 0.001f, 3f);

                if (scene.SpawnedDirtSplats.Count == 0) break;

                Program.Print("tap the sponge");
                Program.Tap(Camera.main.WorldToScreenPoint(scene.Sponge.Position));
                EngineLoop.Run(0.5f);
                EngineLoop.RunUntil(() => scene.Sponge.Transform.localPosition.sqrMagnitude < 0.001f, 5f);

                if (scene.SpawnedDirtSplats.Count == 0) break;

                Program.Print("rinse the car with the hose");
                Vector3 above = new Vector3(0f, 1.5f, 0f);
                Drag(0.6f, hose, body.min + above, new Vector3(body.max.x, body.min.y) + above, new Vector3(body.min.x, body.max.y) + above, body.max + above);
                EngineLoop.Run(1f);
            }
            Program.WaitForNavigation();
        }
    }
}
