// The prefabs: each is registered by a path with the engine stand-in (built once, on first use, and never awake itself);
// scenes and other prefabs put them in their inspector fields through Build.Prefab(path), and the game instantiates
// them. Only GlobalObjects is also loaded by the game itself (Resources.Load("GlobalObjects")).
using System;
using UnityEngine;

namespace Host
{
    public static class Prefabs
    {
        // Global and meta map
        public const string LoadingSpinner = "Host/LoadingSpinner";
        public const string LoadingText = "Host/LoadingText";
        public const string MapHud = "Host/MetaMapHUD";
        public const string MapHudWithCoins = "Host/MetaMapHUDWithCoins";
        public const string MapIndicator = "Host/MetaMapIndicator";
        public const string NodeEffect = "Host/NodeEffect";
        public const string AgeGateCoppa = "Host/AgeGateCOPPA";
        public const string AgeGateTerms = "Host/AgeGateToS";

        public static void RegisterAll()
        {
            EngineLoop.RegisterPrefab(GlobalObjects.ResourcePath, GlobalObjects.Build);
            Register(LoadingSpinner, MapPrefabs.LoadingSpinner);
            Register(LoadingText, MapPrefabs.LoadingText);
            Register(MapHud, () => MapPrefabs.Hud(false));
            Register(MapHudWithCoins, () => MapPrefabs.Hud(true));
            Register(MapIndicator, MapPrefabs.Indicator);
            Register(NodeEffect, () => Build.Effect("NodeEffect"));
            Register(AgeGateCoppa, () => MapPrefabs.AgeGate(true));
            Register(AgeGateTerms, () => MapPrefabs.AgeGate(false));
            MapPrefabs.RegisterAll();
            LevelPrefabs.RegisterAll();
            DialogPrefabs.RegisterAll();
            MapExtras.RegisterAll();
            Tutorials.RegisterAll();
            Services.RegisterPrefabs();
            BoostsAndBoss.RegisterAll();
            MasterPrefabs.RegisterAll();
            Minigames.RegisterAll();
        }

        public static void Register(string path, Func<GameObject> build)
        {
            EngineLoop.RegisterPrefab(path, build);
        }

        /// The root of a dialog prefab: tagged "Dialog" (what ScreenPrinter lists), with the UIPanel that NGUI dialogs
        /// carry.
        public static GameObject DialogRoot(string name)
        {
            GameObject go = Build.Obj(name);
            go.tag = ScreenPrinter.DialogTag;
            go.AddComponent<UIPanel>();
            return go;
        }
    }
}
