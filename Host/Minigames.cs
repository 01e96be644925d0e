// The bonus minigames that follow a fever when a bonus peg was hit: the level's minigame prompt (the master's words), the
// two minigame prefabs (the bubble organ: keys that blow bubbles; the blueberry game: berries thrown up from the bonus
// buckets, squished by a tap), the bonus peg of a board, and what the screen shows of a minigame.
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Host
{
    public static class Minigames
    {
        public const string BubbleOrgan = "Host/BubbleOrgan";
        public const string OrganBubble = "Host/OrganBubble";
        public const string BlueberryGame = "Host/BlueberryGame";
        public const string Blueberry = "Host/Blueberry";

        public static void RegisterAll()
        {
            Prefabs.Register(BubbleOrgan, BubbleOrganPrefab);
            Prefabs.Register(OrganBubble, () => Build.Sprite(null, "OrganBubble", 0f, 0f, -0.1f).gameObject.AddComponent<BubbleOrganBubble>().gameObject);
            Prefabs.Register(BlueberryGame, BlueberryGamePrefab);
            Prefabs.Register(Blueberry, BlueberryPrefab);
        }

        /// The level's minigame prompt and the minigames to pick from.
        public static void Fill(MinigameManager minigames, GameObject levelPrefabs)
        {
            GameObject promptObject = Build.Obj("MinigamePrompt", levelPrefabs, 0f, 12f, -2f);
            MinigamePrompt prompt = promptObject.AddComponent<MinigamePrompt>();
            prompt.minigameText = Build.Text(promptObject, "MinigameText");
            prompt.slideInTime = 0.5f;
            minigames.minigamePrompt = prompt;
            minigames.minigamePrefabs = new[] { Build.Prefab(BubbleOrgan), Build.Prefab(BlueberryGame) };
        }

        /// A bonus peg, as the level designer marks one (the peg's serialized type).
        public static void MakeBonusPeg(Peg peg)
        {
            typeof(Peg).GetField("_type", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(peg, Peg.Type.Bonus);
        }

        /// While a minigame is up, its prompt shows and it waits for the player's taps.
        public static bool WaitingForTaps()
        {
            MinigameManager minigames = Managers.InstanceInitialized() ? Managers.minigameManager : null;
            return minigames != null && minigames.minigamePrompt != null && minigames.minigamePrompt.gameObject.activeSelf;
        }

        /// The minigame on screen: its prompt, the points it has made, and what to tap (the organ's keys, the berries).
        public static void Describe(StringBuilder sb)
        {
            if (!WaitingForTaps())
            {
                // A bonus peg still to hit (a hit on it brings a minigame after the fever).
                foreach (Peg peg in Managers.pegManager != null ? Managers.pegManager.allPegsAndBricks : new List<Peg>())
                {
                    if (peg != null && peg.IsBonusPeg && !peg.IsTouched())
                    {
                        Vector3 at = Camera.main.WorldToScreenPoint(peg.transform.position);
                        sb.Append("  bonus peg ").Append(peg.name).Append(" at ").Append(Mathf.RoundToInt(at.x)).Append(' ').Append(Mathf.RoundToInt(at.y)).AppendLine();
                    }
                }
                return;
            }
            sb.Append("  minigame: \"").Append(Managers.minigameManager.minigamePrompt.minigameText.text)
                .Append("\", points ").Append(Managers.scoreManager.minigamePoints).Append(", tap:");
            foreach (string name in new[] { "BubbleOrgan(Clone)", "BlueberryGame(Clone)" })
            {
                GameObject game = GameObject.Find(name);
                foreach (tk2dUIItem item in game != null ? game.GetComponentsInChildren<tk2dUIItem>() : new tk2dUIItem[0])
                {
                    if (item.enabled)
                    {
                        Vector3 p = Camera.main.WorldToScreenPoint(item.transform.position);
                        sb.Append(' ').Append(item.name).Append(" at ").Append(Mathf.RoundToInt(p.x)).Append(' ').Append(Mathf.RoundToInt(p.y)).Append(';');
                    }
                }
            }
            sb.AppendLine();
        }

        // The organ: five keys along the bottom, each with the point its bubbles rise from.
        private static GameObject BubbleOrganPrefab()
        {
            GameObject go = Build.Obj("BubbleOrgan", null, 0f, -8f, -2f);
            BubbleOrgan organ = go.AddComponent<BubbleOrgan>();
            organ.slideInTime = 0.5f;
            organ.velocityMin = 2f;
            organ.velocityMax = 4f;
            organ.bubblePrefab = Build.Prefab(OrganBubble);
            organ.buttons = new tk2dUIItem[5];
            for (int i = 0; i < 5; i++)
            {
                organ.buttons[i] = Build.Item(go, "Key" + (i + 1), -4f + 2f * i, 0f, 1.8f, 2f);
                Build.Obj("SpawnPoint", organ.buttons[i].gameObject, 0f, 1f);
            }
            return go;
        }

        // The blueberry game: berries are thrown up from the bonus buckets towards the cannon; three missed end it.
        private static GameObject BlueberryGamePrefab()
        {
            GameObject go = Build.Obj("BlueberryGame");
            BlueberryGameManager game = go.AddComponent<BlueberryGameManager>();
            game.spawnCircle = Build.Obj("SpawnCircle", go, 0f, 0f, -2f);
            game.blueberryPrefab = Build.Prefab(Blueberry);
            game.minigameDuration = 10f;
            game.averageTimeToBlueberrySpawnMin = 0.5f;
            game.averageTimeToBlueberrySpawnMax = 1f;
            game.fadeTime = 0.3f;
            game.minBlueberryScale = 0.8f;
            game.maxBlueberryScale = 1.2f;
            game.minShootSpeed = 12f;
            game.maxShootSpeed = 15f;
            game.targetRadius = 2f;
            return go;
        }

        private static GameObject BlueberryPrefab()
        {
            tk2dUIItem item = Build.Item(null, "Blueberry", 0f, 0f, 1f, 1f);
            GameObject go = item.gameObject;
            Build.AddSprite(go);
            go.AddComponent<tk2dSpriteAnimator>();
            go.AddComponent<Rigidbody>();
            go.AddComponent<global::Blueberry>().squishEffectPrefab = Build.Prefab(LevelPrefabs.Effect);
            return go;
        }
    }
}
