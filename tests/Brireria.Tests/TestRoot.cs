using System.Runtime.CompilerServices;

namespace Brireria.Tests;

/// <summary>
/// Points every data folder of the program at one temporary root before any test runs.
/// </summary>
internal static class TestRoot
{
    public static string Path { get; private set; } = "";

    [ModuleInitializer]
    internal static void Init()
    {
        Path = Directory.CreateTempSubdirectory("brireria-tests-").FullName;
        Config.CommonFolderHelper.RootPath = Path;
    }
}
