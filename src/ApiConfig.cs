/// <summary>
/// Holds the API base address, taken from the FUNGAME_API_URL environment variable with a fallback,
/// and game ids; Url simply appends a path to it.
/// </summary>
public static class ApiConfig
{
    public static readonly string BaseUrl = System.Environment.GetEnvironmentVariable("FUNGAME_API_URL") ?? "https://fungame-api.dortalor.example";

    public static readonly string RouletteGameId = "roulette";
    public static readonly string FunTargetGameId = "fun_target";

    public static string Url(string path)
    {
        return BaseUrl + path;
    }
}
