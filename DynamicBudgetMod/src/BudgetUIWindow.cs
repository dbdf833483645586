/*
 * Shows a draggable window of BudgetDataCore.Instance's stats, toggled by a toolbar button added
 * once the application launcher is ready. The window draws only in the space center or editor, and
 * only while that instance exists. Its one button trades morale and pay for efficiency and resets
 * the launch count. It then starts a strike or reprices parts through BudgetDataCore.
 */
using UnityEngine;
using KSP.UI.Screens;

namespace DynamicBudgetMod
{
    /// <summary>
    /// Created fresh on each scene entry; false means it is not kept across scenes.
    /// </summary>
    [KSPAddon(KSPAddon.Startup.EveryScene, false)]
    public class BudgetUIWindow : MonoBehaviour
    {
        /// <summary>
        /// Held so the button is added only once and can be removed from the launcher in OnDestroy.
        /// </summary>
        private ApplicationLauncherButton appIcon;
        private bool displayMenu = false;
        private Rect mainRect = new Rect(250, 250, 290, 300);

        void Start()
        {
            GameEvents.onGUIApplicationLauncherReady.Add(InitializeToolbarIcon);
        }

        void OnDestroy()
        {
            GameEvents.onGUIApplicationLauncherReady.Remove(InitializeToolbarIcon);
            if (appIcon != null) { ApplicationLauncher.Instance.RemoveModApplication(appIcon); }
        }

        private void InitializeToolbarIcon()
        {
            if (appIcon == null)
            {
                Texture2D iconTexture = GameDatabase.Instance.GetTexture("WELDERAPack/Plugins/Kerballabor/labor_icon", false);

                // Both the on and off callbacks toggle, so each click flips displayMenu; the
                // button shows in the space center, VAB and SPH.
                appIcon = ApplicationLauncher.Instance.AddModApplication(
                    () => ToggleUI(), () => ToggleUI(), null, null, null, null,
                    ApplicationLauncher.AppScenes.SPACECENTER | ApplicationLauncher.AppScenes.VAB | ApplicationLauncher.AppScenes.SPH,
                    iconTexture
                );
            }
        }

        private void ToggleUI()
        {
            displayMenu = !displayMenu;
        }

        void OnGUI()
        {
            if (HighLogic.LoadedScene != GameScenes.SPACECENTER && HighLogic.LoadedScene != GameScenes.EDITOR) return;
            if (displayMenu && BudgetDataCore.Instance != null)
            {
                // The returned rect is stored so a dragged window keeps its new position on later
                // frames.
                mainRect = GUILayout.Window(8821, mainRect, RenderContent, "Totally not labor labor Panel", GUILayout.ExpandHeight(true));
            }
        }

        private void RenderContent(int id)
        {
            BudgetDataCore core = BudgetDataCore.Instance;

            GUILayout.BeginVertical(GUI.skin.box);
            // Banner priority is lockdown, then markup strike, then the efficiency line; its 100%
            // test matches the Plan100Percent condition in ApplyDynamicRAMPatch.
            if (core.isLockdownStrikeActive)
            {
                GUI.color = Color.red;
                GUILayout.Label("» facility locked down because of you «");
            }
            else if (core.isMarkupStrikeActive)
            {
                GUI.color = Color.red;
                GUILayout.Label("» the workers hope you like inflation «");
            }
            else
            {
                GUI.color = Color.cyan;
                if (Mathf.Approximately(core.efficiency, 1.0f) && core.morale > 50 && core.isOverrideDisabled)
                {
                    GUILayout.Label("EFICENCY:100%");
                }
                else
                {
                    GUILayout.Label(core.launchCount < 12 ? "EFFICENCY: 99%" : "EFFICENCY: 25%");
                }
            }
            // Reset here so the labels below are not tinted.
            GUI.color = Color.white;
            GUILayout.EndVertical();

            GUILayout.Space(5);

            GUILayout.Label("Launches Dispatched: " + core.launchCount + " / 12");
            GUILayout.Label("Staff Morale Metric: " + core.morale + "%");
            GUILayout.Label("Base Workspace Wages: " + core.pay + " kerbux");
            GUILayout.Label("Facility Efficiency: " + (core.efficiency * 100).ToString("F0") + "%");

            GUILayout.Space(15);

            GUI.backgroundColor = Color.green;
            // Efficiency goes from 0.25 to 0.99 with the override cleared, and from any other
            // value to 1.0 with it set. For example, morale 20 and pay 3 at 0.99 become efficiency
            // 1.0, morale 10, pay 2 and 0 launches, and prices are then reapplied.
            if (GUILayout.Button("Deducted their pay for efficency", GUILayout.Height(38)))
            {
                if (Mathf.Approximately(core.efficiency, 0.25f))
                {
                    core.efficiency = 0.99f;
                    core.isOverrideDisabled = false;
                }
                else if (Mathf.Approximately(core.efficiency, 0.99f))
                {
                    core.efficiency = 1.0f;
                    core.isOverrideDisabled = true;
                }
                else
                {
                    core.efficiency = 1.0f;
                    core.isOverrideDisabled = true;
                }

                core.launchCount = 0;
                core.morale -= 10;
                core.pay -= 1;

                // Both stats floor at zero. Zero morale with zero pay starts a lockdown, zero
                // morale alone a markup strike, and anything else only reprices. For example,
                // morale 10 and pay 5 become 0 and 4, which starts a markup strike.
                if (core.morale < 0) core.morale = 0;
                if (core.pay < 0) core.pay = 0;

                if (core.morale <= 0 && core.pay <= 0)
                {
                    core.TriggerStrikeEvent(true);
                }
                else if (core.morale <= 0)
                {
                    core.TriggerStrikeEvent(false);
                    ScreenMessages.PostScreenMessage("Workers are striking! HOPE YOU LIKE INFLATION!!!", 5.0f, ScreenMessageStyle.UPPER_LEFT);
                }
                else
                {
                    core.ApplyDynamicRAMPatch();
                    ScreenMessages.PostScreenMessage("PAY  DEDUCTED: WORK HARDER.", 4.0f, ScreenMessageStyle.UPPER_LEFT);
                }
            }
            GUI.backgroundColor = Color.white;

            // Called last with no rect, so the whole window serves as the drag handle.
            GUI.DragWindow();
        }
    }
}
