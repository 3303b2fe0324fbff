// Stand-in for the TwinCAT.Ads library and the PLC: the address types that the programs name.
namespace TwinCAT.Ads;

/// <summary>
/// An AMS net id: six byte values separated by dots, such as 5.1.2.3.1.1.
/// </summary>
public class AmsNetId
{
    private readonly byte[] _bytes;

    public AmsNetId(string address)
    {
        var parts = address.Split('.');
        if (parts.Length != 6 || !parts.All(p => byte.TryParse(p, out _)))
            throw new FormatException($"'{address}' is not an AMS net id (six byte values separated by dots)");
        _bytes = parts.Select(byte.Parse).ToArray();
    }

    public static AmsNetId Parse(string address) => new AmsNetId(address);
}

public enum AmsPort
{
    /// <summary>The PLC runtime's port.</summary>
    SERVER_1 = 851
}
