/*
 * Keeps a save's labor state and reprices every loaded part from it. That state is morale, pay,
 * efficiency, launch count and the strike flags with their end time. Start fills any unset stats
 * from the first BUDGET_DEFAULT_SETTINGS node, then hooks launch, editor-start and scene-load
 * events. Each launch, editor start, strike start or strike expiry runs ApplyDynamicRAMPatch. It
 * picks a CHEAP_CONFIG_PLAN node by name and multiplies each part's first-seen cost by that node's
 * multiplier. Other classes reach the public fields through the static Instance and call the patch
 * after changing them.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using KSP.UI.Screens;

namespace DynamicBudgetMod
{
    [KSPScenario(ScenarioCreationOptions.AddToAllGames, GameScenes.SPACECENTER, GameScenes.FLIGHT, GameScenes.EDITOR)]
    public class BudgetDataCore : ScenarioModule
    {
        /// <summary>
        /// -1, or a negative efficiency, marks a stat as never set, which lets
        /// LoadInitialDefaultsFromConfig fill it; isPersistant fields are saved and loaded with the
        /// scenario.
        /// </summary>
        [KSPField(isPersistant = true)] public int morale = -1;
        [KSPField(isPersistant = true)] public int pay = -1;
        [KSPField(isPersistant = true)] public float efficiency = -1f;
        [KSPField(isPersistant = true)] public int launchCount = 0;
        [KSPField(isPersistant = true)] public bool isOverrideDisabled = false;

        /// <summary>
        /// Universal time in seconds at which the active strike ends; it is only read while one of
        /// the two flags below is set.
        /// </summary>
        [KSPField(isPersistant = true)] public double strikeEndTime = 0.0;
        [KSPField(isPersistant = true)] public bool isMarkupStrikeActive = false;
        [KSPField(isPersistant = true)] public bool isLockdownStrikeActive = false;

        /// <summary>
        /// Set in OnAwake to the newest scenario instance; the UI window and console hook reach the
        /// state only through this.
        /// </summary>
        public static BudgetDataCore Instance;

        /// <summary>
        /// Base cost per part name, recorded once and static, so every later multiplier applies to
        /// that first value instead of an already scaled cost.
        /// </summary>
        private static Dictionary<string, float> originalCosts = new Dictionary<string, float>();

        public override void OnAwake()
        {
            base.OnAwake();
            Instance = this;
        }

        void Start()
        {
            GameEvents.onLaunch.Add(OnRocketLaunched);
            GameEvents.onEditorStarted.Add(ApplyEditorRefresh);
            GameEvents.onLevelWasLoaded.Add(OnSceneLoadedCheckLockdown);

            // Stats are filled and expired strikes ended before the first repricing, so the plan
            // choice sees current values.
            LoadInitialDefaultsFromConfig();
            EvaluateStrikeTimers();
            ApplyDynamicRAMPatch();
        }

        void OnDestroy()
        {
            GameEvents.onLaunch.Remove(OnRocketLaunched);
            GameEvents.onEditorStarted.Remove(ApplyEditorRefresh);
            GameEvents.onLevelWasLoaded.Remove(OnSceneLoadedCheckLockdown);
        }

        void Update()
        {
            EvaluateStrikeTimers();
        }

        private void LoadInitialDefaultsFromConfig()
        {
            // Runs only while some stat still holds its unset marker; a save with all three set
            // keeps its values.
            if (morale == -1 || pay == -1 || efficiency < 0f)
            {
                ConfigNode settingsNode = null;
                ConfigNode[] allStartupConfigs = GameDatabase.Instance.GetConfigNodes("BUDGET_DEFAULT_SETTINGS");
                foreach (ConfigNode node in allStartupConfigs) { settingsNode = node; break; }

                if (settingsNode != null)
                {
                    // Each key is optional, and a stat with no key stays unset until the next
                    // load; efficiency is parsed with the invariant culture, so a dot decimal
                    // reads the same on any locale.
                    if (settingsNode.HasValue("startingMorale")) morale = int.Parse(settingsNode.GetValue("startingMorale"));
                    if (settingsNode.HasValue("startingPay")) pay = int.Parse(settingsNode.GetValue("startingPay"));
                    if (settingsNode.HasValue("startingEfficiency")) efficiency = float.Parse(settingsNode.GetValue("startingEfficiency"), CultureInfo.InvariantCulture);

                    if (settingsNode.HasValue("startcfg"))
                    {
                        string targetConfigName = settingsNode.GetValue("startcfg");
                        Debug.Log("[LaborMod] Initializing system using config target path: " + targetConfigName);
                    }
                }
                else
                {
                    // Unlike the config path, this also clears launchCount and isOverrideDisabled.
                    ResetStatsToDefault();
                }
            }
        }

        public void ResetStatsToDefault()
        {
            morale = 100;
            pay = 12;
            efficiency = 0.99f;
            launchCount = 0;
            isOverrideDisabled = false;
        }

        /// <summary>
        /// At 12 or more launches, an efficiency within float tolerance of 0.99 or 1.0 drops to
        /// 0.25 and the override clears, which shuts out Plan100Percent. For example, the 12th
        /// launch at 0.99 gives 0.25; a 13th launch at 0.25 changes nothing.
        /// </summary>
        private void OnRocketLaunched(EventReport report)
        {
            launchCount++;
            ScreenMessages.PostScreenMessage($"Launch {launchCount}/12 tracked!", 4.0f, ScreenMessageStyle.UPPER_LEFT);

            if (launchCount >= 12)
            {
                if (Mathf.Approximately(efficiency, 0.99f) || Mathf.Approximately(efficiency, 1.0f))
                {
                    efficiency = 0.25f;
                    isOverrideDisabled = false;
                    ScreenMessages.PostScreenMessage("PRODUCTION WARNING: deduct pay for the chinese kerbals to make work harder!", 5.0f, ScreenMessageStyle.UPPER_LEFT);
                }
            }

            ApplyDynamicRAMPatch();
        }

        private void ApplyEditorRefresh()
        {
            ApplyDynamicRAMPatch();
        }

        private void OnSceneLoadedCheckLockdown(GameScenes scene)
        {
            // Runs on every scene load, so each entry into the editor during a lockdown is sent
            // back to the space center with a dialog.
            if (scene == GameScenes.EDITOR && isLockdownStrikeActive)
            {
                HighLogic.LoadScene(GameScenes.SPACECENTER);
                PopupDialog.SpawnPopupDialog(new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), "ur cooked", "Facility Locked Down", "The Vehicle Assembly Building and Spaceplane Hangar are completely closed due to you bastard!\n\nEngineers refuse to open the doors.", "Understood", false, HighLogic.UISkin);
            }
        }

        public void EvaluateStrikeTimers()
        {
            double current = Planetarium.GetUniversalTime();

            // Once the time passes strikeEndTime, a lockdown also resets all stats to defaults and
            // a markup strike leaves them alone. Both flags then clear before repricing, because
            // the patch reads them to choose the plan.
            if (isMarkupStrikeActive || isLockdownStrikeActive)
            {
                if (current >= strikeEndTime)
                {
                    if (isLockdownStrikeActive)
                    {
                        ResetStatsToDefault();
                        ScreenMessages.PostScreenMessage("The lockdown strike has ended!", 6.0f, ScreenMessageStyle.UPPER_LEFT);
                    }
                    else
                    {
                        ScreenMessages.PostScreenMessage("The pricing strike has ended!", 5.0f, ScreenMessageStyle.UPPER_LEFT);
                    }

                    isMarkupStrikeActive = false;
                    isLockdownStrikeActive = false;
                    ApplyDynamicRAMPatch();
                }
            }
        }

        public void ApplyDynamicRAMPatch()
        {
            // A markup strike picks PlanStrike1600; otherwise under 12 launches picks
            // Plan99Percent, and 12 or more keeps Plan25Percent. Plan100Percent overrides these
            // only with no strike, efficiency 1.0, morale above 50 and the override set. For
            // example, efficiency 1.0 with the override set gives Plan100Percent at morale 90 and
            // Plan99Percent at morale 50 with 5 launches.
            string targetPlanName = "Plan25Percent";

            if (isMarkupStrikeActive)
            {
                targetPlanName = "PlanStrike1600";
            }
            else if (launchCount < 12)
            {
                targetPlanName = "Plan99Percent";
            }

            if (!isMarkupStrikeActive && !isLockdownStrikeActive && Mathf.Approximately(efficiency, 1.0f) && morale > 50 && isOverrideDisabled)
            {
                targetPlanName = "Plan100Percent";
            }

            ConfigNode targetPlan = null;
            ConfigNode[] planNodes = GameDatabase.Instance.GetConfigNodes("CHEAP_CONFIG_PLAN");
            foreach (ConfigNode node in planNodes)
            {
                if (node.GetValue("name") == targetPlanName)
                {
                    targetPlan = node;
                    break;
                }
            }

            // With no node of that name, prices are left as they were.
            if (targetPlan == null) return;

            float activeMultiplier = float.Parse(targetPlan.GetValue("multiplier"), CultureInfo.InvariantCulture);

            foreach (AvailablePart part in PartLoader.LoadedPartsList)
            {
                if (part != null && part.internalConfig != null)
                {
                    // The base is the config's cost value when present, else the current
                    // part.cost. For example, base 600 under multiplier 0.25 gives 150, and a
                    // later plan change recomputes from 600, not 150.
                    if (!originalCosts.ContainsKey(part.name))
                    {
                        if (part.internalConfig.HasValue("cost"))
                        {
                            originalCosts[part.name] = float.Parse(part.internalConfig.GetValue("cost"), CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            originalCosts[part.name] = part.cost;
                        }
                    }

                    float calculatedCost = originalCosts[part.name] * activeMultiplier;

                    part.cost = calculatedCost;

                    if (part.partPrefab != null)
                    {
                        Part prefabPart = part.partPrefab.GetComponent<Part>();
                        if (prefabPart != null && prefabPart.partInfo != null)
                        {
                            prefabPart.partInfo.cost = calculatedCost;
                        }
                    }
                }
            }

            if (HighLogic.LoadedSceneIsEditor) { GameEvents.onEditorRestart.Fire(); }
        }

        /// <summary>
        /// A game day here is 21600 seconds, so a markup strike lasts 3 days (64,800 s) and a
        /// lockdown 7 days (151,200 s). The end time counts from now, so a new trigger restarts the
        /// clock. Prices update at once, and a lockdown started in the editor moves to the space
        /// center.
        /// </summary>
        public void TriggerStrikeEvent(bool fullLockdown)
        {
            double secondsPerGameDay = 21600.0;
            double strikeDays = 3.0;

            if (fullLockdown)
            {
                strikeDays = 7.0;
                isLockdownStrikeActive = true;
            }
            else
            {
                isMarkupStrikeActive = true;
            }

            strikeEndTime = Planetarium.GetUniversalTime() + (strikeDays * secondsPerGameDay);
            ApplyDynamicRAMPatch();

            if (fullLockdown && HighLogic.LoadedSceneIsEditor)
            {
                HighLogic.LoadScene(GameScenes.SPACECENTER);
            }
        }
    }
}
