using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DynamicBudgetMod;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the example's commands on a new game and keeps what it prints.</summary>
public abstract class GameTest : IDisposable
{
    protected const string Deduct = "click Deducted their pay for efficency";
    protected static readonly string KrakenSettings = Path.Combine(Path.GetDirectoryName(typeof(KrakenSurpriseMod.KrakenSurprise).Assembly.Location), "settings.cfg");
    private readonly StringWriter output = new StringWriter();
    private GameHost host = new GameHost(Path.Combine(AppContext.BaseDirectory, "GameData"));
    private string gameDataFolder;
    private readonly CultureInfo culture = CultureInfo.CurrentCulture;

    protected GameTest()
    {
        File.Delete(KrakenSettings);
        Console.SetOut(output);
    }

    public void Dispose()
    {
        host.Dispose();
        CultureInfo.CurrentCulture = culture;
        File.Delete(KrakenSettings);
        if (gameDataFolder != null) Directory.Delete(gameDataFolder, true);
    }

    /// <summary>Starts the game on a GameData folder holding one part, "tank" of cost 1000, and this cfg text.</summary>
    protected void UseGameData(string cfg)
    {
        gameDataFolder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(gameDataFolder, "test.cfg"), "PART\n{\nname = tank\ncost = 1000\n}\n" + cfg);
        host = new GameHost(gameDataFolder);
    }

    /// <summary>Runs the rest of the test as on a system that writes decimals with a comma.</summary>
    protected static void UseCommaDecimals()
    {
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = comma;
    }

    protected void Run(params string[] lines)
    {
        foreach (string line in lines) host.Run(line);
    }

    protected string Output => output.ToString();
    protected static BudgetDataCore Core => BudgetDataCore.Instance;
    protected static float Cost(string part) => PartLoader.LoadedPartsList.Single(p => p.name == part).cost;
}
