/*
 * Loads tuning values from a settings.cfg beside the plugin assembly when a flight scene starts.
 * Then, once per second of accumulated frame time, it rolls a one-in-N chance, or reacts to F4, to
 * post a warning and, after a delay, explode every part of the active vessel. The isExploding flag
 * gates Update so this instance schedules at most one attack. The component disables itself once
 * the parts have exploded.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Collections;
using UnityEngine;

namespace KrakenSurpriseMod
{
    [KSPAddon(KSPAddon.Startup.Flight, false)]
    public class KrakenSurprise : MonoBehaviour
    {
        private bool isKrakenHungry = true;
        private float explosionDelaySeconds = 4.0f;
        /// <summary>
        /// These defaults stay in effect if the file is missing or a value fails to parse; 100
        /// gives a 1 in 100 chance per roll.
        /// </summary>
        private int oneInXChance = 100; 

        /// <summary>
        /// Accumulates Time.deltaTime so the chance is rolled once per elapsed second rather than
        /// once per frame.
        /// </summary>
        private float timer = 0.0f;
        /// <summary>
        /// Set before the coroutine starts and never cleared, so Update stops scheduling further
        /// attacks.
        /// </summary>
        private bool isExploding = false;

        void Start()
        {
            LoadOrCreateConfiguration();
        }

        private void LoadOrCreateConfiguration()
        {
            string pluginFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string configFilePath = Path.Combine(pluginFolderPath, "settings.cfg");

            // When missing, the defaults are written first so the load step below reads them back.
            if (!File.Exists(configFilePath))
            {
                try
                {
                    ConfigNode newSettings = new ConfigNode();
                    newSettings.AddValue("isKrakenHungry", "true");
                    newSettings.AddValue("explosionDelaySeconds", "4.0");
                    newSettings.AddValue("oneInXChance", "100");
                    
                    newSettings.Save(configFilePath, "KrakenSurprise Mod Settings\n// Max chance value limit is 2147483647 (32-bit int limit)");
                    Debug.Log("[KrakenSurpriseMod] Generated missing settings.cfg file successfully.");
                }
                catch (Exception e)
                {
                    Debug.LogError("[KrakenSurpriseMod] Failed to write settings.cfg: " + e.Message);
                }
            }

            // Checked again because the write above may have failed, in which case the field
            // defaults stay.
            if (File.Exists(configFilePath))
            {
                ConfigNode loadedNode = ConfigNode.Load(configFilePath);
                if (loadedNode != null)
                {
                    if (loadedNode.HasValue("isKrakenHungry"))
                    {
                        if (bool.TryParse(loadedNode.GetValue("isKrakenHungry"), out bool hungry)) isKrakenHungry = hungry;
                    }
                    if (loadedNode.HasValue("explosionDelaySeconds"))
                    {
                        // Invariant culture keeps "4.0" parsing the same on locales that use a
                        // comma as decimal separator.
                        if (float.TryParse(loadedNode.GetValue("explosionDelaySeconds"), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float delay)) explosionDelaySeconds = delay;
                    }
                    if (loadedNode.HasValue("oneInXChance"))
                    {
                        if (int.TryParse(loadedNode.GetValue("oneInXChance"), out int chance)) oneInXChance = chance;
                        // Values below 1, such as 0 or -5, become 1, which gives Range(1, 2) and
                        // so makes every roll hit.
                        if (oneInXChance < 1) 
                        {
                            oneInXChance = 1; 
                        }
                    }
                }
            }
        }

        void Update()
        {
            if (!isKrakenHungry || isExploding)
            {
                return;
            }

            if (!HighLogic.LoadedSceneIsFlight || FlightGlobals.ActiveVessel == null)
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.F4))
            {
                TriggerKrakenAttack();
                return;
            }

            timer += Time.deltaTime;
            if (timer >= 1.0f)
            {
                // Reset to zero rather than reduced by one, so any fraction past the full second
                // is dropped.
                timer = 0.0f;
                CheckRandomChance();
            }
        }

        private void CheckRandomChance()
        {
            // Summed as a 64-bit long so oneInXChance + 1 cannot overflow, then clamped so the
            // exclusive maximum still fits in an int.
            long exclusiveMax = (long)oneInXChance + 1;
            
            // With the default of 100, Range(1, 101) yields 1 to 100, a 1% hit. With int.MaxValue
            // the sum 2147483648 is clamped to 2147483647, giving odds of one in 2147483646.
            if (exclusiveMax > int.MaxValue)
            {
                exclusiveMax = int.MaxValue;
            }

            // Unity's Random.Range(int min, int max) expects an exclusive max. 
            int randomEvaluation = UnityEngine.Random.Range(1, (int)exclusiveMax);
            
            if (randomEvaluation == 1)
            {
                TriggerKrakenAttack();
            }
        }


        private void TriggerKrakenAttack()
        {
            isExploding = true;
            // The vessel is captured now, so the parts destroyed later belong to the vessel that
            // was active at this moment.
            StartCoroutine(DelayTheKraken(FlightGlobals.ActiveVessel));
        }

        private IEnumerator DelayTheKraken(Vessel ship)
        {
            // The message lasts one second longer than the delay so it is still shown when the
            // parts explode.
            ScreenMessages.PostScreenMessage("<color=red>THE KRAKEN WOKE UP YOU ARE COOKED GNG gng</color>", explosionDelaySeconds + 1.0f, ScreenMessageStyle.UPPER_LEFT);
            
            yield return new WaitForSeconds(explosionDelaySeconds);
            UnleashTheKraken(ship);
            this.enabled = false;
        }

        private void UnleashTheKraken(Vessel ship)
        {
            if (ship == null || ship.parts == null) return;

            // Iterating from the end keeps the remaining indices valid if exploding a part removes
            // it from ship.parts.
            for (int i = ship.parts.Count - 1; i >= 0; i--)
            {
                Part targetPart = ship.parts[i];

                if (targetPart != null)
                {
                    targetPart.explode();
                }
            }
        }
    }
}
