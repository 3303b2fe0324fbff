// Stand-in for the TwinCAT.Ads library and the PLC: a session that registers symbols and reads
// them from the symbol table that TcpRouter.PlcSymbolTable finds.
using TwinCAT.Ads.TcpRouter;
using TwinCAT.TypeSystem;

namespace TwinCAT.Ads;

public class AdsSession : IDisposable
{
    /// <summary>Connects: a symbol table that can't be read throws here.</summary>
    public AdsSession(AmsNetId netId, int port)
    {
        PlcSymbolTable.Read();
    }

    public SymbolCollection Symbols { get; } = new SymbolCollection();

    public void AddSymbol(string instancePath) => Symbols.Add(instancePath);

    public void SumRead() => Symbols.Read(true);

    public IEnumerable<ISymbol> GetAddedSymbols() => Symbols.Added;

    /// <summary>Nothing to close: the table file is opened only while it is read.</summary>
    public void Dispose()
    {
    }
}

/// <summary>The symbols added to one session, in the order they were added.</summary>
public class SymbolCollection
{
    internal readonly List<AdsSymbol> Added = new List<AdsSymbol>();

    public AdsSymbol this[int index] => Added[index];

    public AdsSymbol? this[string instancePath] => Added.Find(s => s.InstancePath == instancePath);

    /// <summary>Throws when the PLC holds no symbol of that path.</summary>
    public void Add(string instancePath)
    {
        if (!PlcSymbolTable.Read().TryGetValue(instancePath, out var entry))
            throw new KeyNotFoundException($"The PLC holds no symbol '{instancePath}'");
        Added.Add(new AdsSymbol(instancePath, entry.TypeName, entry.Value.GetType()));
    }

    /// <summary>Reads the table once and gives every added symbol its value from that read.</summary>
    public void Read(bool all)
    {
        var table = PlcSymbolTable.Read();
        foreach (var symbol in Added)
            symbol.Value = table.TryGetValue(symbol.InstancePath, out var entry)
                ? new SymbolLoadedValue(symbol, entry.Value)
                : new SymbolUnloadedValue();
    }
}

public class AdsSymbol : ISymbol
{
    internal AdsSymbol(string instancePath, string typeName, Type managedType)
    {
        InstancePath = instancePath;
        TypeName = typeName;
        Type = new DataType(managedType);
    }

    public string Name => InstancePath;
    public string InstancePath { get; }
    public string TypeName { get; }
    public DataType Type { get; }

    /// <summary>The value of the last read: a SymbolLoadedValue, or a SymbolUnloadedValue before it.</summary>
    public object Value { get; internal set; } = new SymbolUnloadedValue();

    public object? ReadValue() =>
        PlcSymbolTable.Read().TryGetValue(InstancePath, out var entry) ? entry.Value : null;
}

public record SymbolLoadedValue(ISymbol Symbol, object Value);

public record SymbolUnloadedValue;
