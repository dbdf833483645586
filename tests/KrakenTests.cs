/*
 * Drives the kraken mod through its settings file beside its assembly, which GameTest deletes
 * before and after each test. The default GameData gives the flight vessel three parts.
 */
using System.IO;
using Xunit;

public class KrakenTests : GameTest
{
    private const string Warning = "THE KRAKEN WOKE UP";

    [Fact]
    public void MissingSettingsFileIsWrittenWithTheDefaults()
    {
        Run("scene FLIGHT");
        string settings = File.ReadAllText(KrakenSettings);
        Assert.Contains("isKrakenHungry = true", settings);
        Assert.Contains("explosionDelaySeconds = 4.0", settings);
        Assert.Contains("oneInXChance = 100", settings);
    }

    [Fact]
    public void ChanceBelowOneAttacksWithinTheFirstSecondAfterTheSetDelay()
    {
        UseCommaDecimals();
        // With a chance below one every roll attacks, so the warning should come between 0.9 s and
        // 1.1 s into the flight, and all parts should be gone 0.5 s later.
        File.WriteAllText(KrakenSettings, "oneInXChance = -1\nexplosionDelaySeconds = 0.5\n");
        Run("scene FLIGHT", "wait 0.9");
        Assert.DoesNotContain(Warning, Output);

        Run("wait 0.2");
        Assert.Contains(Warning, Output);
        Assert.Equal(3, FlightGlobals.ActiveVessel.parts.Count);

        Run("wait 0.5");
        Assert.Empty(FlightGlobals.ActiveVessel.parts);
    }

    [Fact]
    public void F4AttacksOnceAndExplodesEveryPartAfterTheDelay()
    {
        Run("scene FLIGHT", "key F4");
        Assert.Contains(Warning, Output);

        // A second F4 should not warn again, and the default 4.0 s delay puts the explosions
        // between 3.84 s and 4.04 s after the first F4.
        Run("wait 1", "key F4", "wait 2.8");
        Assert.Equal(3, FlightGlobals.ActiveVessel.parts.Count);

        Run("wait 0.2");
        Assert.Empty(FlightGlobals.ActiveVessel.parts);
        Assert.Contains("liquidEngine exploded", Output);
        Assert.Equal(2, Output.Split(Warning).Length);
    }

    [Fact]
    public void NoAttackWhenTheKrakenIsNotHungry()
    {
        File.WriteAllText(KrakenSettings, "isKrakenHungry = false\n");
        Run("scene FLIGHT", "key F4", "wait 5");
        Assert.DoesNotContain(Warning, Output);
        Assert.Equal(3, FlightGlobals.ActiveVessel.parts.Count);
    }
}
