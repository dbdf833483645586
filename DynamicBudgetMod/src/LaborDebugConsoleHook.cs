/*
 * Watches every Unity log message while the space center is loaded and treats a plain log line
 * reading "fill vehicle up" as a command, ignoring case and outer spaces. It sets the state
 * reached after 12 launches, with efficiency 0.25 and the override cleared, then reprices parts.
 */
using UnityEngine;

namespace DynamicBudgetMod
{
    [KSPAddon(KSPAddon.Startup.SpaceCentre, false)]
    public class LaborDebugConsoleHook : MonoBehaviour
    {
        void Start() { Application.logMessageReceived += OnConsoleInputIntercept; }
        void OnDestroy() { Application.logMessageReceived -= OnConsoleInputIntercept; }

        private void OnConsoleInputIntercept(string logString, string stackTrace, LogType type)
        {
            // Warnings, errors and empty messages are skipped.
            if (type == LogType.Log && !string.IsNullOrEmpty(logString))
            {
                string command = logString.Trim().ToLower();
                if (command == "fill vehicle up" && BudgetDataCore.Instance != null)
                {
                    BudgetDataCore.Instance.launchCount = 12;
                    BudgetDataCore.Instance.efficiency = 0.25f;
                    BudgetDataCore.Instance.isOverrideDisabled = false;
                    BudgetDataCore.Instance.ApplyDynamicRAMPatch();
                    ScreenMessages.PostScreenMessage("CHEATS: their vehicles are filled", 5.0f, ScreenMessageStyle.UPPER_LEFT);
                }
            }
        }
    }
}
