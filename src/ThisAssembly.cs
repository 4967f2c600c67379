/// <summary>
/// Assembly information constants
/// </summary>
internal static class ThisAssembly
{
    /// <summary>
    /// Assembly version
    /// </summary>
    internal const string Version = "6.0.0.849";

    /// <summary>
    /// Assembly name
    /// </summary>
    internal const string Name = "ExchangeEnumerator";

    /// <summary>
    /// Company name
    /// </summary>
    public const string CompanyName = "Contoso Tools";

    /// <summary>
    /// Copyright notice
    /// </summary>
    public const string Copyright = "© 2003-2013 Contoso Tools";
}
