// The fuel pit stop as its scene file would make it: the vehicles waiting at the pump, the pump with
// its readout digits, its hose, a nozzle and a sign for each fuel, the backdrops, the exit button and
// a camera.
using System;
using System.Linq;
using PelneTra;
using RoadTrip.Core;
using RoadTrip.PitStop;
using RoadTrip.PitStop.Fuel;
using SolsaRel.Scenes;
using UnityEngine;

namespace RoadTrip.Example
{
    /// <summary>
    /// Builds the fuel pit stop scene out of plain game objects and then scripts one visit to it.
    /// The parameterless Build exits to the driving scene. The other Build makes the root through
    /// Prefabs.PitStopRoot and adds one backdrop per location after the first enum value and one
    /// vehicle per vehicle type after the first, each with its own fuel. It then adds the pump with
    /// two readout digits and a hose, a sign and a nozzle for every fuel, and the exit button, and
    /// activates the root last. Play works on whatever nozzle, pump and vehicle are current once
    /// the scene is running, so Build must have been run and the scene navigated to first.
    /// </summary>
    public static class FuelScene
    {
        public static void Build()
        {
            Build(Program.Reference("driving"));
        }

        /// <summary>The scene, going on to the given scene once the stop is over.</summary>
        public static void Build(SceneReference autoExitScene)
        {
            FuelSceneController controller = Prefabs.PitStopRoot<FuelSceneController>("Fuel", autoExitScene, 8f);
            GameObject root = controller.gameObject;
            Art.Set(controller, "m_fullTankAutoExitTime", 2f);
            // These fields are set by name through Art.Set, so a renamed field on the controller
            // would break this line rather than the compiler.
            Art.Set(controller, "m_autoExitFuelMinimum", 5);
            Prefabs.Camera(root.transform);

            GameObject backdrops = Art.Child(root.transform, "Backdrops");
            // Skip(1) leaves out the first LocationType value, so that value gets no backdrop
            // child or selector.
            foreach (LocationType location in Enum.GetValues(typeof(LocationType)).Cast<LocationType>().Skip(1))
            {
                Art.Set(Art.Child(backdrops.transform, location.ToString()).AddComponent<LocationTypeSelector>(), "m_locationType", location);
            }
            backdrops.AddComponent<LocationMultiplexer>();

            GameObject vehicles = Art.Child(root.transform, "Vehicles");
            vehicles.AddComponent<VehicleMultiplexer>();
            // A vehicle of each type, each taking its own fuel: the story's is shown.
            FuelType[] fuels = { FuelType.Gas, FuelType.Gas, FuelType.Diesel, FuelType.Premium };
            foreach (VehicleType type in Enum.GetValues(typeof(VehicleType)).Cast<VehicleType>().Skip(1))
            {
                GameObject car = Art.Child(vehicles.transform, type.ToString());
                // Every vehicle stands at the same spot, with its tank 1.5 right of it and 1
                // above.
                car.transform.localPosition = new Vector3(-3f, -2f, 0f);
                car.AddComponent<AudioSource>().clip = Art.Clip("Tank Close", 0.5f);
                GameObject tank = Art.Child(car.transform, "Tank");
                tank.transform.localPosition = new Vector3(1.5f, 1f, 0f);
                Art.Animators(tank, 4, "Close", "Open");
                FuelingVehicle vehicle = car.AddComponent<FuelingVehicle>();
                Art.Set(vehicle, "m_vehicleType", type);
                Art.Set(vehicle, "m_fuelType", fuels[(int)type]);
                Art.Set(vehicle, "m_fuelTankPosition", tank);
            }

            GameObject pumpObject = Art.Child(root.transform, "Pump");
            pumpObject.transform.localPosition = new Vector3(4f, -1f, 0f);
            GameObject connection = Art.Child(pumpObject.transform, "Hose Connection");
            connection.transform.localPosition = new Vector3(0f, 1.5f, 0f);
            GameObject[] digits = new GameObject[2];
            for (int i = 0; i < digits.Length; i++)
            {
                digits[i] = Art.Child(pumpObject.transform, "Digit " + (i + 1));
                // Two digits at x = -0.3 + 0.6 × i give -0.3 and 0.3, so they sit 0.6 apart and
                // centred on the pump, 3 units up.
                digits[i].transform.localPosition = new Vector3(-0.3f + 0.6f * i, 3f, 0f);
                digits[i].AddComponent<TextMesh>();
            }
            FuelPump pump = pumpObject.AddComponent<FuelPump>();
            Art.Set(pump, "m_digits", digits);
            Art.Set(pump, "m_fuelHoseConnection", connection);
            Art.Set(pump, "m_fillAmount", 20);
            Art.Set(pump, "m_fuelRate", 8f);
            Art.Child(pumpObject.transform, "Hose").AddComponent<FuelHose>();

            GameObject signs = Art.Child(pumpObject.transform, "Signs");
            GameObject nozzles = Art.Child(pumpObject.transform, "Nozzles");
            nozzles.transform.localPosition = new Vector3(-1f, 0.5f, 0f);
            // Unlike the loops over vehicles and locations, this one does not skip the first
            // value, so every FuelType gets both a sign and a nozzle.
            foreach (FuelType fuel in Enum.GetValues(typeof(FuelType)))
            {
                Art.Set(Art.Child(signs.transform, fuel.ToString()).AddComponent<FuelTypeSelector>(), "m_fuelType", fuel);
                Nozzle(nozzles.transform, fuel);
            }
            signs.AddComponent<FuelTypeMultiplexer>();
            nozzles.AddComponent<FuelNozzleMultiplexer>();

            GameObject exit = Art.Child(root.transform, "Exit Button");
            exit.transform.localPosition = new Vector3(5.5f, 4f, 0f);
            // The touch bounds are centred on the button's own local position (5.5, 4) and are 1.5
            // on a side, so they reach from 4.75 to 6.25 across and from 3.25 to 4.75 up.
            Art.Set(exit.AddComponent<TouchArea>(), "m_Bounds", new Bounds(exit.transform.localPosition, new Vector3(1.5f, 1.5f, 0f)));
            Art.Sounds(exit, "Tap");
            exit.AddComponent<PitStopExitButton>();

            // The readout is the digits' texts joined in order, Digit 1 then Digit 2.
            Watch.Add(root, "pump", () => string.Concat(digits.Select(digit => digit.GetComponent<TextMesh>().text)));
            Watch.Add(root, "tank", () => FuelingVehicle.Current ? FuelingVehicle.Current.TankMux.Animator.name : "no vehicle");
            root.SetActive(true);
        }

        /// <summary>A nozzle resting at the pump: its tip points left, at the vehicle, and the hose joins its back.</summary>
        private static void Nozzle(Transform parent, FuelType fuel)
        {
            GameObject go = Art.Child(parent, fuel + " Nozzle");
            // The two vertices give the nozzle a box 1.2 wide and 0.5 tall, centred on it.
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(-0.6f, -0.25f, 0f), new Vector3(0.6f, 0.25f, 0f) } };
            go.AddComponent<MeshRenderer>();
            GameObject output = Art.Child(go.transform, "Output");
            // The output sits at the mesh's left edge, x = -0.6, which is the tip. The hose attach
            // sits at x = 0.5, just inside the right edge, which is the back.
            output.transform.localPosition = new Vector3(-0.6f, 0f, 0f);
            GameObject attach = Art.Child(go.transform, "Hose Attach");
            attach.transform.localPosition = new Vector3(0.5f, -0.1f, 0f);
            Art.Sounds(go, "PickUp", "InsertNozzle", "TankFull");
            FuelNozzle nozzle = go.AddComponent<FuelNozzle>();
            Art.Set(nozzle, "m_fuelType", fuel);
            Art.Set(nozzle, "m_hoseAttach", attach);
            // The array holds a single zero vector.
            Art.Set(nozzle, "m_hoseAttachPositions", new Vector3[1]);
            Art.Set(nozzle, "m_outputOffset", output);
            Art.Set(nozzle, "m_fuelingAngle", 20f);
            Art.Set(nozzle, "m_soundLoopPumping", Art.Clip("Pumping Loop", 1f));
        }

        /// <summary>
        /// Drags the nozzle into the tank, lets the tank fill, taps the nozzle to hang it back on the pump,
        /// and runs until the scene has gone on.
        /// </summary>
        public static void Play()
        {
            // The nozzle is whichever one the multiplexer reports as active, and the pump and
            // vehicle are found the same way. If any of them is missing, the lines below
            // dereference null.
            FuelNozzle nozzle = UnityEngine.Object.FindObjectOfType<FuelNozzleMultiplexer>().ActiveNozzle;
            FuelPump pump = UnityEngine.Object.FindObjectOfType<FuelPump>();
            Program.Print("backdrop: " + UnityEngine.Object.FindObjectOfType<LocationMultiplexer>().ActiveLocation.LocationType + ", nozzle: " + nozzle.name);

            Program.Print("drag the nozzle to the tank");
            // Program.Drag takes world points and, with its defaults here, moves the nozzle over
            // half a second with no hold before lifting.
            Program.Drag(nozzle.Position, FuelingVehicle.Current.FuelTankPosition);
            // This wait has no time limit, so it runs until the nozzle reports the tank full.
            EngineLoop.RunUntil(() => nozzle.IsFuelFull);
            EngineLoop.Run(0.5f);

            Program.Print("tap the nozzle");
            Program.Tap(Camera.main.WorldToScreenPoint(nozzle.Position));
            Program.WaitForNavigation();
        }
    }
}
