// Stand-in for the TwinCAT.Ads library and the PLC: the symbol types that the programs read.
namespace TwinCAT.TypeSystem;

public interface ISymbol
{
    string Name { get; }
    string InstancePath { get; }
    /// <summary>The PLC type as the symbol table writes it, e.g. DINT.</summary>
    string TypeName { get; }
    DataType Type { get; }
    /// <summary>The symbol's current value, read from the PLC now; null when the PLC no longer holds it.</summary>
    object? ReadValue();
}

public record DataType(Type ManagedType);
