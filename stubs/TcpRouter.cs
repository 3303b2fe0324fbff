// Stand-in for the TwinCAT.Ads library and the PLC: the route to the PLC, which here is a symbol
// table file, one symbol a line: instance path<TAB>PLC type<TAB>value.
using System.Globalization;

namespace TwinCAT.Ads.TcpRouter;

public static class PlcSymbolTable
{
    /// <summary>The file that PLC_SYMBOLS names, else the table shipped beside the program.</summary>
    public static string FilePath =>
        Environment.GetEnvironmentVariable("PLC_SYMBOLS") is { Length: > 0 } path
            ? path
            : Path.Combine(AppContext.BaseDirectory, "plc-symbols.tsv");

    /// <summary>Reads the whole table afresh: instance path to PLC type and .NET value.</summary>
    public static Dictionary<string, (string TypeName, object Value)> Read()
    {
        var table = new Dictionary<string, (string, object)>();
        int lineNumber = 0;
        foreach (var line in File.ReadLines(FilePath))
        {
            lineNumber++;
            if (line.Trim().Length == 0) continue;
            var fields = line.Split('\t');
            if (fields.Length != 3)
                throw new FormatException($"{FilePath}:{lineNumber}: expected instance path<TAB>PLC type<TAB>value");
            try
            {
                table[fields[0]] = (fields[1], ParseValue(fields[1], fields[2]));
            }
            catch (Exception ex) when (ex is FormatException or OverflowException)
            {
                throw new FormatException($"{FilePath}:{lineNumber}: {ex.Message}", ex);
            }
        }
        return table;
    }

    private static object ParseValue(string typeName, string text)
    {
        var culture = CultureInfo.InvariantCulture;
        return typeName switch
        {
            "BOOL" => bool.Parse(text),
            "INT" => short.Parse(text, culture),
            "UINT" => ushort.Parse(text, culture),
            "DINT" => int.Parse(text, culture),
            "REAL" => float.Parse(text, culture),
            "LREAL" => double.Parse(text, culture),
            "STRING" => text,
            "ARRAY OF BYTE" => Convert.FromHexString(text.Replace(" ", "")),
            _ => throw new FormatException($"unknown PLC type '{typeName}'"),
        };
    }
}
