/// <summary>
/// 信息model
/// </summary>
public class InfoMd
{
    /// <summary>
    /// Setters are private, so these four strings are fixed once the constructor runs.
    /// </summary>
    public string Name { get; private set; }
    public string Pile { get; private set; }
    public string Length { get; private set; }
    public string RockLev { get; private set; }

    /// <summary>
    /// Values are kept as the given text; nothing is parsed.
    /// </summary>
    public InfoMd(string name, string pile, string length, string rockLev)
    {
        Name = name;
        Pile = pile;
        Length = length;
        RockLev = rockLev;
    }
}
