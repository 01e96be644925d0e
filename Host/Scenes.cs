// The scenes and prefabs of the game, registered by name with the engine stand-in: the "metamap" scene (loaded first, as
// on a device), the level scenes (level000, the first level a new player is sent to, and the levels of the map), and
// every prefab (Prefabs.RegisterAll).
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static class Scenes
    {
        public const string MetaMap = "metamap";

        /// The level a new player is sent to (MetaMapManager.NewUserLevel). It is not one of LevelManager.levelNames:
        /// beating it unlocks levelNames[0], and the board skips the intro dialog on it.
        public const string TutorialLevel = "level000";

        /// The nodes of the map, in order.
        public static readonly string[] MapNodes = { TutorialLevel, "level001", "level002", "level003", "level004", "level005", SpecialPieces.PiecesLevel, SpecialPieces.CuratedLevel, SpecialPieces.GridLevel, "level009" };

        /// Registers every prefab and scene. The meta map is registered first (scene index 0).
        public static void RegisterAll()
        {
            Prefabs.RegisterAll();
            EngineLoop.RegisterScene(MetaMap, MetaMapScene.Build);
            foreach (Board board in Boards.All)
            {
                Board b = board;
                EngineLoop.RegisterScene(b.sceneName, () => LevelScene.Build(b));
            }
        }

        /// LevelManager.levelNames: the levels of the map after the tutorial level.
        public static List<LevelInfo> LevelInfos()
        {
            var list = new List<LevelInfo>();
            for (int i = 1; i < MapNodes.Length; i++)
            {
                list.Add(new LevelInfo { sceneName = MapNodes[i], humanReadableName = "Level " + i, seriesID = Boards.Find(MapNodes[i]).seriesID });
            }
            return list;
        }

        public static string NodeText(string scene)
        {
            return scene == TutorialLevel ? "Start" : int.Parse(scene.Substring("level".Length)).ToString();
        }

        /// The main camera every scene has: orthographic, 20 world units high, looking down +z from z = -10.
        public static Camera MainCamera()
        {
            GameObject go = Build.Obj("Main Camera", null, 0f, 0f, -10f);
            go.tag = "MainCamera";
            Camera camera = go.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 10f;
            return camera;
        }
    }
}
