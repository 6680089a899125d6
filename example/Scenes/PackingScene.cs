// The packing scene as its scene file would make it: the clothesline with its clothing and
// accessories, the open suitcase, the exit button, Jinja, the music and a camera. The line's point
// masses and the items waiting on it are kinematic: their joints would hold them up.
using System.Linq;
using JalteTra;
using PelneTra;
using RoadTrip.Packing;
using SolsaRel.Scenes;
using UnityEngine;

namespace RoadTrip.Example
{
    /// <summary>
    /// Builds the packing scene in code and drives it through a round of packing. Play finds the
    /// suitcase, the clothesline and the exit through the controller that Build sets up.
    /// </summary>
    public static class PackingScene
    {
        public static void Build()
        {
            // The prefabs the scene spawns from, kept out of the scene as prefab files are.
            Transform prefabs = new GameObject("Packing Prefabs").transform;
            // This holder sits outside the scene root and stays inactive, so the point mass, the
            // clothespin and the item prefabs never run there.
            prefabs.gameObject.SetActive(false);

            GameObject root = new GameObject("Packing");
            root.SetActive(false);
            PackingSceneController controller = root.AddComponent<PackingSceneController>();
            Art.Set(controller, "m_nextScene", Program.Reference("driving"));
            // The controller's idle exit time is set to 60.
            Art.Set(controller, "m_idleExitTime", 60f);
            Prefabs.Camera(root.transform);
            Prefabs.Music(root.transform, "Packing Music");
            Prefabs.Jinja(root.transform).transform.localPosition = new Vector3(-5f, -3.5f, 0f);
            BuildSuitcase(root.transform);
            Clothesline line = BuildClothesline(root.transform, prefabs);

            GameObject exit = Art.Child(root.transform, "Exit Button");
            exit.transform.localPosition = new Vector3(5.5f, -4f, 0f);
            // The exit's touch bounds are a 1.2-unit square centred on the button at (5.5, -4).
            Art.Set(exit.AddComponent<TouchArea>(), "m_Bounds", new Bounds(exit.transform.localPosition, new Vector3(1.2f, 1.2f, 0f)));
            exit.AddComponent<TouchAreaObserver>();
            Art.Sounds(exit, "Tap");
            exit.AddComponent<PackingExitButton>();

            // An empty slot, or a destroyed item that Unity treats as false, shows as "-". A null
            // list shows nothing.
            Watch.Add(root, "on the line", () => line.ActiveClothing == null ? "" : string.Join(", ", line.ActiveClothing.Select(c => c ? c.name : "-")));
            // When Jinja's face has no look target, this shows "ahead".
            Watch.Add(root, "jinja watches", () => controller.Jinja.Face.LookTarget ? controller.Jinja.Face.LookTarget.name : "ahead");
            Watch.Add(root, "suitcase", () => Holds(controller.Suitcase));
            Watch.Add(root, "lid closed", () => controller.Suitcase.SuitcaseLid.IsClosed);
            root.SetActive(true);
        }

        private static void BuildSuitcase(Transform root)
        {
            GameObject go = Art.Child(root, "Suitcase");
            go.transform.localPosition = new Vector3(2.5f, -3f, 0f);
            // The case art is 4 by 2 and sits half a unit below the suitcase's origin.
            Visual(go.transform, "Case", new Vector2(4f, 2f)).transform.localPosition = new Vector3(0f, -0.5f, 0f);
            BoxCollider2D hotspot = Art.Child(go.transform, "Hotspot").AddComponent<BoxCollider2D>();
            hotspot.isTrigger = true;
            // The offset and size make the trigger reach from y = -0.5 to 2.5 above the suitcase's
            // origin. For a 3-tall box raised by 1, that is 1 - 1.5 to 1 + 1.5.
            hotspot.offset = new Vector2(0f, 1f);
            hotspot.size = new Vector2(4f, 3f);
            GameObject lid = Art.Child(go.transform, "Lid");
            // The lid is hinged at the case's left edge (x = -2, half of its 4-unit width) and
            // starts swung open by 100 degrees.
            lid.transform.localPosition = new Vector3(-2f, 0.5f, 0f);
            lid.transform.localEulerAngles = new Vector3(0f, 0f, 100f);
            SuitcaseLid suitcaseLid = lid.AddComponent<SuitcaseLid>();
            Art.Set(suitcaseLid, "m_closeTime", 0.5f);

            Suitcase suitcase = go.AddComponent<Suitcase>();
            // All three points sit on the suitcase's centre line: the top at 0.5, the second at -1
            // and the folding position at 2. In world space the folding position lands at (2.5,
            // -1).
            Art.Set(suitcase, "m_top", Point(go.transform, "Top", 0f, 0.5f));
            Art.Set(suitcase, "m_secondPosition", Point(go.transform, "Second", 0f, -1f));
            Art.Set(suitcase, "m_foldingPosition", Point(go.transform, "Folding Position", 0f, 2f));
            Art.Set(suitcase, "m_hotspot", hotspot);
            // The largest item width of 3 leaves room inside the 4-unit case.
            Art.Set(suitcase, "m_maxItemWidth", 3f);
        }

        private static Clothesline BuildClothesline(Transform root, Transform prefabs)
        {
            GameObject go = Art.Child(root, "Clothesline");
            go.SetActive(false);
            go.transform.localPosition = new Vector3(0f, 3f, 0f);
            Art.Sounds(go, "Pluck", "Pull");
            GameObject endLeft = Art.Child(go.transform, "End Left");
            // The two static ends stand 12 units apart, at x = -6 and x = 6. Only the right end
            // carries a distance joint.
            endLeft.transform.localPosition = new Vector3(-6f, 0f, 0f);
            endLeft.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
            GameObject endRight = Art.Child(go.transform, "End Right");
            endRight.transform.localPosition = new Vector3(6f, 0f, 0f);
            endRight.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
            endRight.AddComponent<DistanceJoint2D>();

            GameObject pointMass = Art.Child(prefabs, "Point Mass");
            pointMass.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            pointMass.AddComponent<DistanceJoint2D>();
            GameObject clothespin = Art.Child(prefabs, "Clothespin");
            clothespin.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            Visual(clothespin.transform, "Pin", new Vector2(0.1f, 0.3f));
            Clothespin pin = clothespin.AddComponent<Clothespin>();
            // Reset runs before any field of the pin is set by hand.
            pin.Reset();

            GameObject accessories = Art.Child(root, "Accessory");
            accessories.transform.localPosition = new Vector3(5f, 0.5f, 0f);

            Clothesline line = go.AddComponent<Clothesline>();
            // Reset comes before the Art.Set calls. The values set below are therefore the ones
            // kept over whatever Reset assigns.
            line.Reset();
            Art.Set(line, "m_endLeft", endLeft);
            Art.Set(line, "m_endRight", endRight);
            // Three clothing slots stand along the line at x = -3.5, -0.5 and 2.5, all at the
            // line's height and all named "Slot".
            Art.Set(line, "m_baseClothingLocations", new[] { -3.5f, -0.5f, 2.5f }.Select(x => Point(go.transform, "Slot", x, 0f).gameObject).ToArray());
            Art.Set(line, "m_samplePointMass", pointMass);
            Art.Set(line, "m_sampleClothespin", clothespin);
            Art.Set(line, "m_accessoryPosition", accessories);
            // Each name becomes a clothing prefab, and "Clothing" plus that name must be a member
            // of PackableObjectType.
            Art.Set(line, "m_allClothing", new[] { "Pants", "Socks", "Dress", "Jacket" }.Select(name => Clothing(prefabs, name)).ToList());
            Art.Set(line, "m_allAccessories", new[] { "Ball", "Sunhat" }.Select(name => Accessory(prefabs, name)).ToList());
            go.SetActive(true);
            return line;
        }

        /// <summary>A clothing prefab: pinned at its top corners, folding from its hanging look to a flat one.</summary>
        private static Clothing Clothing(Transform prefabs, string name)
        {
            GameObject go = Art.Child(prefabs, name);
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            go.AddComponent<DistanceJoint2D>();
            // The collider matches the 1.2 by 1.2 hanging art. The folded art is only 1 by 0.4.
            go.AddComponent<BoxCollider2D>().size = new Vector2(1.2f, 1.2f);
            Art.Sounds(go, "Drop", "Fold", "Land", "Down");
            GameObject normal = Visual(go.transform, "Normal", new Vector2(1.2f, 1.2f));
            GameObject folded = Visual(go.transform, "Folded", new Vector2(1f, 0.4f));
            folded.SetActive(false);
            Clothing clothing = go.AddComponent<Clothing>();
            ItemFields(clothing, "Clothing" + name);
            Art.Set(clothing, "m_normalVisuals", normal);
            Art.Set(clothing, "m_foldedVisuals", folded);
            // The anchors sit at the top corners. A y of 0.6 is half of the 1.2 height, and the x
            // of ±0.5 lies just inside the 0.6 half-width.
            Art.Set(clothing, "m_anchorOffsetLeft", new Vector2(-0.5f, 0.6f));
            Art.Set(clothing, "m_anchorOffsetRight", new Vector2(0.5f, 0.6f));
            return clothing;
        }

        private static PackableObject Accessory(Transform prefabs, string name)
        {
            GameObject go = Art.Child(prefabs, name);
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            go.AddComponent<BoxCollider2D>();
            Art.Sounds(go, "Pop", "Pick Up", "Drop", "Fold", "Land", "Down");
            Visual(go.transform, "Art", Vector2.one);
            PackableObject accessory = go.AddComponent<PackableObject>();
            ItemFields(accessory, "Accessory" + name);
            return accessory;
        }

        private static void ItemFields(PackableObject item, string type)
        {
            // Enum.Parse throws an ArgumentException when the type name is not a member of the
            // enum.
            Art.Set(item, "m_objectType", System.Enum.Parse(typeof(PackableObject.PackableObjectType), type));
            Art.Set(item, "m_clearance", 0.25f);
        }

        /// <summary>Blank art of the given size, centred on its parent.</summary>
        private static GameObject Visual(Transform parent, string name, Vector2 size)
        {
            GameObject go = Art.Child(parent, name);
            // The Vector2 widens to a Vector3 with z = 0. For example, size (4, 2) gives corners
            // (-2, -1, 0) and (2, 1, 0).
            Vector3 half = size * 0.5f;
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name, vertices = new[] { -half, half } };
            go.AddComponent<MeshRenderer>();
            return go;
        }

        private static Transform Point(Transform parent, string name, float x, float y)
        {
            Transform point = Art.Child(parent, name).transform;
            point.localPosition = new Vector3(x, y, 0f);
            return point;
        }

        private static string Holds(Suitcase suitcase)
        {
            // An empty suitcase reads "empty". Otherwise each item is listed with its state, for
            // example "Pants Hide".
            return suitcase.Contents.Count == 0 ? "empty" : string.Join(", ", suitcase.Contents.Select(item => item.name + " " + item.CurrentState));
        }

        private static Vector2 Screen(Vector3 world)
        {
            // Dropping the z of the screen point keeps only its pixel coordinates.
            return Camera.main.WorldToScreenPoint(world);
        }

        /// <summary>A finger put down on one point, moved to another, held there a moment, and lifted.</summary>
        public static void Drag(Vector3 from, Vector3 to)
        {
            // Both durations are counted in frames, twenty and ten frames' time, so they follow
            // EngineLoop.FrameTime.
            Program.Drag(from, to, 20 * EngineLoop.FrameTime, 10 * EngineLoop.FrameTime);
        }

        /// <summary>
        /// Pulls a piece of clothing off the line into the suitcase, taps the accessory so that it
        /// folds and flies in on top, then taps the exit.
        /// </summary>
        public static void Play()
        {
            PackingSceneController packing = Object.FindObjectOfType<PackingSceneController>();
            Clothesline line = packing.GetComponentInChildren<Clothesline>();
            // Two steps are run before the first item on the line is read.
            EngineLoop.Step(2);

            Clothing clothing = line.ActiveClothing[0];
            Program.Print("pull " + clothing.name + " off the line and drop it in the suitcase");
            // The clothing is dragged from where it hangs to the suitcase's folding position.
            Drag(clothing.Position, packing.Suitcase.FoldingPosition);
            // The wait lasts until this piece is the suitcase's top item.
            EngineLoop.RunUntil(() => packing.Suitcase.Top == clothing);

            // Every Clothing is a PackableObject, so the type test is what picks out an accessory.
            // First throws if no accessory is active.
            PackableObject accessory = packing.GetComponentsInChildren<PackableObject>().First(item => !(item is Clothing));
            EngineLoop.RunUntil(() => accessory.IsWaiting);
            Program.Print("tap the " + accessory.name);
            Program.Tap(Screen(accessory.Position));
            // After the tap, the wait lasts until the clothing under the accessory reaches the
            // Hide state.
            EngineLoop.RunUntil(() => clothing.CurrentState == PackableObject.State.Hide);

            Transform exit = packing.ExitButton.transform;
            Program.Print("tap the exit");
            Program.Tap(Screen(exit.position));
            // The contents are printed only once the lid reports closed.
            EngineLoop.RunUntil(() => packing.Suitcase.SuitcaseLid.IsClosed);
            Program.Print("packed: " + Holds(packing.Suitcase));
            Program.WaitForNavigation();
        }
    }
}
