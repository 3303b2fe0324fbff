using System.Diagnostics;
using System.Text;
using Xunit;

namespace SumSymbolTest.Tests;

/// <summary>
/// Starts each built program as a user does, in a 200-column terminal, on a symbol table that the
/// test writes: the shipped table with the test's own lines after it (a later line of a path wins).
/// </summary>
public class ProgramTests : IDisposable
{
    private readonly StringBuilder _screen = new StringBuilder();
    private Process? _process;
    private string _table = "";

    private Process Start(string program, string ownLines, string? leftOut = null)
    {
        var shipped = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "plc-symbols.tsv"));
        var table = _table = Path.GetTempFileName();
        File.WriteAllLines(table, shipped.Where(line => leftOut == null || !line.StartsWith(leftOut)));
        File.AppendAllText(table, ownLines);

        // A process started in the background inherits an ignored SIGINT; env restores it for Ctrl+C.
        var dll = Path.Combine(AppContext.BaseDirectory, program + ".dll");
        var start = new ProcessStartInfo("script", ["-qec", $"stty cols 200; exec env --default-signal=INT dotnet {dll}", "/dev/null"])
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            Environment = { ["PLC_SYMBOLS"] = table },
        };
        var process = _process = Process.Start(start)!;
        process.OutputDataReceived += (_, e) => { lock (_screen) _screen.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        return process;
    }

    private void WaitFor(Process process, params string[] texts)
    {
        var deadline = DateTime.Now.AddSeconds(30);
        while (DateTime.Now < deadline && !texts.All(Screen().Contains))
        {
            // Once it has ended, the parameterless wait lets the last output arrive.
            if (process.WaitForExit(100)) { process.WaitForExit(); break; }
        }
        foreach (var text in texts) Assert.Contains(text, Screen());
    }

    /// <summary>Ends a program that a failed or finished test left running.</summary>
    public void Dispose()
    {
        if (_process is { HasExited: false }) _process.Kill(true);
        _process?.Dispose();
    }

    private string Screen()
    {
        lock (_screen) return _screen.ToString();
    }

    [Fact]
    public void Program001_ShowsFormattedValuesAndTypes_AndStopsOnCtrlC()
    {
        var process = Start("001_SumSymbolTest",
            "DDCurrentPos\tREAL\t1.5\nDDArmLen\tLREAL\t2.25\nDDCurveSize\tARRAY OF BYTE\t0a ff\n" +
            "RdMachMessage\tSTRING\t[E1] Ready\n");

        WaitFor(process, "DDCurrentPos", "1.5000", "REAL", "2.25000000", "LREAL", "0A FF", "ARRAY OF BYTE", "[E1] Ready");

        process.StandardInput.Write('\x03');
        WaitFor(process, "程序已安全退出");
        Assert.True(process.WaitForExit(10000));
    }

    [Fact]
    public void Program001_EndsAndReportsAReadThatFails()
    {
        var process = Start("001_SumSymbolTest", "");
        WaitFor(process, "01 AB 7F 00");

        // The PLC is gone: the next SumRead throws.
        File.Delete(_table);
        WaitFor(process, "FileNotFoundException");
        Assert.True(process.WaitForExit(10000));
    }

    [Fact]
    public void Program002_ShowsValuesTypesAndBufferLabels()
    {
        var process = Start("002_SumSymbolTest", ".ADR.16#4020_0000,16#134,2,8\tDINT\t4321\n" +
            "   PmD_g_btPMachineBuffer[135] ✨절 단  수 량\tSTRING\t[ok]\n");

        WaitFor(process, "4321", "Int32", "THIS-PC(차트  생산량):", "차 트  생산량", "[ok]");
    }

    [Fact]
    public void Program002_EndsOnANameThatThePlcLacks()
    {
        var process = Start("002_SumSymbolTest", "", "   PmD_g_btPMachineBuffer[141]");

        WaitFor(process, "PmD_g_btPMachineBuffer[141] ✨굵　기", "에 접속할 수 있는 PLC 데이터가 아닙니다.");
        Assert.True(process.WaitForExit(10000));
    }
}
