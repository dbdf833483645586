/*
 * Drives the budget mod through the host's commands and reads its state from the shared
 * BudgetDataCore.Instance, with part prices from PartLoader. Each test starts on GameTest's fresh
 * host. The Deduct click only works once a toolbar click has opened the panel, because the button
 * must be drawn during OnGUI to report a press.
 */
using System.Linq;
using KSP.UI.Screens;
using UnityEngine;
using Xunit;

public class BudgetTests : GameTest
{
    [Fact]
    public void NewGameTakesTheSettingsNodeAndKeepsStatsAcrossScenes()
    {
        // UseGameData adds the tank part at 1000, and this text adds the settings node the mod is
        // expected to read.
        UseGameData("BUDGET_DEFAULT_SETTINGS\n{\nstartingMorale = 70\nstartingPay = 5\nstartingEfficiency = 0.5\n}\n");
        // With a comma as decimal separator, "0.5" must still be read as 0.5, so reading has to
        // ignore the current culture.
        UseCommaDecimals();
        Run("scene SPACECENTER");
        Assert.Equal((70, 5, 0.5f), (Core.morale, Core.pay, Core.efficiency));

        // The launch count and the settings are expected to survive two scene changes through the
        // host's stored persistent fields.
        Run("scene FLIGHT", "launch", "scene EDITOR");
        Assert.Equal((70, 5, 0.5f, 1), (Core.morale, Core.pay, Core.efficiency, Core.launchCount));
    }

    [Fact]
    public void WithoutTheModsDataStatsTakeBuiltInDefaultsAndPricesStay()
    {
        // Only the tank part and no settings node, so the built-in defaults 100, 12 and 0.99 are
        // expected.
        UseGameData("");
        Run("scene FLIGHT", "launch");
        Assert.Equal((100, 12, 0.99f), (Core.morale, Core.pay, Core.efficiency));
        Assert.Equal(1000f, Cost("tank"));
    }

    [Fact]
    public void TwelfthLaunchDropsEfficiencyAndPricesToTheQuarterPlan()
    {
        UseCommaDecimals();
        // The default GameData is used, and the expected liquidEngine prices follow efficiency:
        // 990 at 0.99 and 250 at 0.25.
        Run("scene FLIGHT");
        for (int i = 0; i < 11; i++) Run("launch");
        Assert.Equal((0.99f, 990f), (Core.efficiency, Cost("liquidEngine")));
        Assert.DoesNotContain("PRODUCTION WARNING", Output);

        Run("launch");
        Assert.Contains("Launch 12/12 tracked!", Output);
        Assert.Contains("PRODUCTION WARNING", Output);
        Assert.Equal((0.25f, 250f), (Core.efficiency, Cost("liquidEngine")));
    }

    [Fact]
    public void FullPlanNeedsEfficiencyMoraleAndOverrideAndRepricingDoesNotCompound()
    {
        Run("scene SPACECENTER");
        // Called directly twice, with the price expected to stay 990, not 990 × 0.99.
        Core.ApplyDynamicRAMPatch();
        Assert.Equal(990f, Cost("liquidEngine"));

        // The full 1000 is expected only with efficiency 1.0, the override disabled and morale
        // above 50, so morale 50 still gives 990.
        Core.efficiency = 1.0f;
        Core.isOverrideDisabled = true;
        Core.morale = 50;
        Core.ApplyDynamicRAMPatch();
        Assert.Equal(990f, Cost("liquidEngine"));

        Core.morale = 51;
        Core.ApplyDynamicRAMPatch();
        Assert.Equal(1000f, Cost("liquidEngine"));

        // Turning the override back on returns to 990, which shows repricing starts from the same
        // base each time.
        Core.isOverrideDisabled = false;
        Core.ApplyDynamicRAMPatch();
        Assert.Equal(990f, Cost("liquidEngine"));
    }

    [Fact]
    public void PanelToggleAndDeductStepsEfficiencyAndCostsMoraleAndPay()
    {
        Run("scene SPACECENTER", "gui");
        Assert.DoesNotContain("labor Panel", Output);

        // The first toolbar click turns the panel on. Replace drops carriage returns so the
        // expected text matches on any system.
        Run("toolbar", "gui");
        Assert.NotNull(ApplicationLauncher.Instance.buttons.Single().texture);
        Assert.Contains("== Totally not labor labor Panel ==\nEFFICENCY: 99%\nLaunches Dispatched: 0 / 12\nStaff Morale Metric: 100%\nBase Workspace Wages: 12 kerbux\nFacility Efficiency: 99%\n[Deducted their pay for efficency]", Output.Replace("\r", ""));

        // From 5 launches, one deduct is expected to set efficiency to 1.0, disable the override,
        // reset launches to 0, take 10 morale and 1 pay, and price at 1000.
        Core.launchCount = 5;
        Run(Deduct);
        Assert.Equal((1.0f, true, 0, 90, 11, 1000f), (Core.efficiency, Core.isOverrideDisabled, Core.launchCount, Core.morale, Core.pay, Cost("liquidEngine")));
        Assert.Contains("PAY  DEDUCTED: WORK HARDER.", Output);

        // A deduct at 0.25 is expected to give 0.99 with the override back on, and one at 0.5 to
        // give 1.0 with it off.
        Core.efficiency = 0.25f;
        Run(Deduct);
        Assert.Equal((0.99f, false), (Core.efficiency, Core.isOverrideDisabled));

        Core.efficiency = 0.5f;
        Run(Deduct);
        Assert.Equal((1.0f, true), (Core.efficiency, Core.isOverrideDisabled));

        // The second toolbar click turns the panel off, so that frame's OnGUI draws nothing.
        GUILayout.drawn.Clear();
        Run("toolbar");
        Assert.Empty(GUILayout.drawn);
    }

    [Fact]
    public void MoraleAtZeroBringsAMarkupStrikeUntilItsTimeIsUp()
    {
        Run("scene SPACECENTER", "toolbar");
        // Ten deducts at 10 morale each take morale from 100 to 0 and pay from 12 to 2, which
        // starts the markup strike at 16000.
        for (int i = 0; i < 10; i++) Run(Deduct);
        Assert.Equal((0, 2, true), (Core.morale, Core.pay, Core.isMarkupStrikeActive));
        Assert.Contains("Workers are striking!", Output);
        Assert.Equal(16000f, Cost("liquidEngine"));

        // The strike is expected to end between these two warps, a little over 64799 s and 64800 s
        // after it began, counting the 0.02 s each command's frame adds.
        Run("warp 64799");
        Assert.Equal(16000f, Cost("liquidEngine"));
        Run("warp 1");
        Assert.Contains("The pricing strike has ended!", Output);
        Assert.Equal((false, 990f), (Core.isMarkupStrikeActive, Cost("liquidEngine")));
    }

    [Fact]
    public void LockdownBouncesTheEditorAndItsEndResetsTheStats()
    {
        Run("scene SPACECENTER", "toolbar");
        // Eleven deducts leave pay at 1 with no lockdown, and the twelfth brings pay to 0 and
        // starts it.
        for (int i = 0; i < 11; i++) Run(Deduct);
        Assert.Equal((0, 1, false), (Core.morale, Core.pay, Core.isLockdownStrikeActive));
        Run(Deduct);
        Assert.Equal((0, 0, true), (Core.morale, Core.pay, Core.isLockdownStrikeActive));

        // The extra frame gives the editor's objects an Update and a coroutine step before the
        // popup and the move back to SPACECENTER are checked.
        Run("scene EDITOR", "wait 0.02");
        Assert.Contains("[popup] Facility Locked Down", Output);
        Assert.Equal(GameScenes.SPACECENTER, HighLogic.LoadedScene);

        // When the lockdown ends, every stat is expected back at its built-in default, with both
        // strikes off.
        Run("warp 151200");
        Assert.Contains("The lockdown strike has ended!", Output);
        Assert.Equal((100, 12, 0.99f, false, false), (Core.morale, Core.pay, Core.efficiency, Core.isLockdownStrikeActive, Core.isMarkupStrikeActive));
        Run("scene EDITOR");
        Assert.Equal(GameScenes.EDITOR, HighLogic.LoadedScene);
    }

    [Fact]
    public void FillVehicleUpCheatSetsTwelveLaunchesAndOtherLogLinesDoNothing()
    {
        // A phrase that is too short, one that is too long and an error-type log of the exact
        // phrase are all expected to do nothing.
        Run("scene SPACECENTER", "log fill vehicle", "log fill vehicle up now");
        Debug.LogError("fill vehicle up");
        Assert.Equal((0, 0.99f), (Core.launchCount, Core.efficiency));

        // The text reaches the log with its extra spaces and odd case, so the match must ignore
        // both.
        Run("log   Fill Vehicle UP ");
        Assert.Contains("CHEATS: their vehicles are filled", Output);
        Assert.Equal((12, 0.25f, 250f), (Core.launchCount, Core.efficiency, Cost("liquidEngine")));
    }
}
