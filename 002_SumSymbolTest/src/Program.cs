/*
 * Connects to one ADS target, registers a fixed list of PLC symbol paths in the session, and then
 * redraws a console table once per second with their latest values. Each cycle calls SumRead to
 * refresh every registered symbol and asks GetValueByName for each name's value. It then walks the
 * session's symbol list again to find that name's loaded entry, whose index decides which columns
 * it fills. Rows are rebuilt from nothing each cycle, and the loop runs until an exception reaches
 * the outer handler, which prints it and lets Main end.
 */
using System;
using System.Threading.Tasks;

using TwinCAT.Ads;
using TwinCAT.Ads.TcpRouter;

using SumSymbolTest;


using Spectre.Console;


class Program
{
    static async Task Main(string[] args)
    {
        // The order of this list matters, because the row loop below treats the first three
        // symbols (=> 0 to => 2) as group rows.
        string[] testPlc = TestPlc();

        // The wrapper holds the session; AdsConnect must run before any other call on it, since
        // the other methods read its session field.
        AdsSumSymbol adsSum = new AdsSumSymbol();


        // Hardcoded NetId and port.
        try
        {
            string targetNetId = "192.168.110.121.1.1";
            int targetPort = 851;

            // Parse throws on a malformed NetId string; that exception, like one from the connect,
            // lands in the outer catch and is printed.
            AmsNetId amsNetId = AmsNetId.Parse(targetNetId);
            adsSum.AdsConnect(amsNetId, targetPort);


            foreach (string plcName in testPlc)
            {
                // AddPlcSymbol returns true when adding failed, so true here means the name was
                // rejected.
                bool adsAddError = adsSum.AddPlcSymbol(plcName);
                if (adsAddError)
                {
                    AnsiConsole.MarkupLine($"{Markup.Escape(plcName)} [bold red]에 접속할 수 있는 PLC 데이터가 아닙니다.[/]");
                    // Stops at the first rejected name, before any read or table is drawn; names
                    // after it in the list are never added.
                    return;
                }
            }

            // The table and its columns are built once outside the loop; only its rows change per
            // cycle.
            Table table = new Table()
                .AddColumn(" 심볼명 ") // => 0
                .AddColumn(" 기 호 ")      // => 1
                .AddColumn(" 데이터 형식 ")    // => 2
                .AddColumn(" 스케일링 ") // => 3
                .AddColumn(" 계측값 ")       // => 4
                .AddColumn(" 단 위 ")   // => 5
                .AddColumn(" 코멘트 설명 ");    // => 6

            while (true)
            {

                // One read refreshes every registered symbol, so the values taken below all come
                // from the same cycle.
                adsSum.SumRead();

                table.Rows.Clear(); // 이전 행 제거

                foreach (string plcName in testPlc)
                {
                    // The value is looked up by name before the scan below, which only supplies
                    // the symbol's type, path and index.
                    object? value = adsSum.GetValueByName(plcName);

                    int i = 0;

                    // Scans the session's symbols from index 0 upward; unlike GetValueByName it
                    // skips unloaded entries instead of stopping at them. It ends only when
                    // something inside throws, which the catch turns into a break, so a name
                    // matching several loaded entries adds one row for each.
                    while (true)
                    {
                        try
                        {
                            switch (adsSum._adsSession.Symbols[i].Value)
                            {
                                case SymbolUnloadedValue:
                                    break;
                                case SymbolLoadedValue symbol:
                                    // This break leaves only the switch, so the scan goes on to
                                    // the next index.
                                    if (symbol.Symbol.InstancePath != plcName)
                                        break;

                                    // A null value becomes an empty string here.
                                    string result =  Convert.ToString(value); 

                                    // Symbols at index 0 through 2 show their path in the first
                                    // column. Any later index shows it in instancePath instead.
                                    String group_name    = (i <= 2) ? symbol.Symbol.InstancePath : "";
                                    String instancePath  = (i > 2) ? symbol.Symbol.InstancePath : "";

                                    String plc_row       = String.Empty;
                                    String plc_comment   = String.Empty;
                                    
                                    String plcRowKorean    = String.Empty;

                                    // Up to index 2 instancePath is empty, so only entries after
                                    // index 2 can yield a row number and comment.
                                    if (i > 1)
                                    {
                                        // The pattern need not match at the start, so leading
                                        // spaces are allowed. For a path "
                                        // PmD_g_btPMachineBuffer[141] ✨..." group 1 is "141" and
                                        // group 2 is the text after the marker and any whitespace.
                                        var match = System.Text.RegularExpressions.Regex.Match(instancePath,@"PmD_g_btPMachineBuffer\[(\d+)\] ✨\s*(.*)");

                                        if (match.Success)
                                        {
                                            plc_row       = match.Groups[1].Value;
                                            plc_comment   = match.Groups[2].Value;

                                        }
                                    }

                                    // Only rows 134 to 140 get a fixed label; every other number,
                                    // and the empty string left when the pattern failed, falls to
                                    // the default label. In the example above, "141" takes the
                                    // default.
                                    plcRowKorean   = plc_row switch
                                    {
                                        "134" => "THIS-PC(차트  생산량):",
                                        "135" => "THIS-PC(절단  수량):",
                                        "136" => "THIS-PC(측정  수량):",
                                        "137" => "THIS-PC(불량  수량):",
                                        "138" => "THIS-PC(불량   율):",
                                        "139" => "THIS-PC(통과  수량):",
                                        "140" => "THIS-PC(통과   율):",
                                        _     => "미지정 값",
                                    };

                                    // Scaling and unit are fixed placeholder cells. AddRow reads
                                    // each cell as markup, so the PLC's text is escaped.
                                    table.AddRow(
                                        $"{Markup.Escape(group_name)}",
                                        $"{plcRowKorean}",
                                        $"{Markup.Escape(symbol.Symbol.Type.ManagedType.Name)}", 
                                        $"해당없음",
                                        $"{Markup.Escape(result)}", 
                                        $"해당없음",
                                        $"{Markup.Escape(plc_comment)}"
                                    );

                                    break;
                            }
                            // Runs after every case, including values that match neither pattern,
                            // so each index is visited once.
                            i++;
                        }
                        catch
                        {
                            break;
                        }
                    }
                }

                Console.Clear(); // Clear the console before redrawing the table
                AnsiConsole.Write(table); // Redraw the table
                await Task.Delay(1000); // Wait for a while before the next read
            }
        }
        catch (Exception ex)
        {
            // Prints the exception that stopped the connect or the loop; Main then returns.
            AnsiConsole.WriteException(ex);
        }

        // Entries are exact instance paths, leading spaces included, since both lookups compare
        // paths with ==.
        string[] TestPlc()
        {
            return new string[] {
                ".ADR.16#4020_0000,16#134,2,8", // 차트생산량   : DINT       => 0
                ".ADR.16#4020_0000,16#136,2,8", // 측정 수량    : DINT       => 1

                " W#0  at %MW256",              // 제어구분     : UINT       => 2

                "   PmD_g_btPMachineBuffer[134] ✨차 트  생산량",
                "   PmD_g_btPMachineBuffer[135] ✨절 단  수 량",
                "   PmD_g_btPMachineBuffer[136] ✨측 정  수 량",
                "   PmD_g_btPMachineBuffer[137] ✨불 량  수 량",
                "   PmD_g_btPMachineBuffer[138] ✨불 량  율　",
                "   PmD_g_btPMachineBuffer[139] ✨통 과  수 량",
                "   PmD_g_btPMachineBuffer[140] ✨통 과  율　",
                "   PmD_g_btPMachineBuffer[141] ✨굵　기　 ",
                "   PmD_g_btPMachineBuffer[142] ✨장 력　均",
                "   PmD_g_btPMachineBuffer[143] ✨장 력   1",
                "   PmD_g_btPMachineBuffer[144] ✨장 력   2",
                "   PmD_g_btPMachineBuffer[145] ✨장 력   3",
                "   PmD_g_btPMachineBuffer[146] ✨장 력   4",
                "   PmD_g_btPMachineBuffer[147] ✨장 력   5",
                "   PmD_g_btPMachineBuffer[148] ✨장 력   6",
                "   PmD_g_btPMachineBuffer[149] ✨장 력   7",
                "   PmD_g_btPMachineBuffer[150] ✨장 력   8",
                "   PmD_g_btPMachineBuffer[151] ✨장 력   9",
                "   PmD_g_btPMachineBuffer[152] ✨장 력  10",
                "   PmD_g_btPMachineBuffer[153] ✨측 장 력 均",
                "   PmD_g_btPMachineBuffer[154] ✨측 장 력  1",
                "   PmD_g_btPMachineBuffer[155] ✨측 장 력  2",
                "   PmD_g_btPMachineBuffer[156] ✨측 장 력  3",
                "   PmD_g_btPMachineBuffer[157] ✨측 장 력  4",
                "   PmD_g_btPMachineBuffer[158] ✨측 장 력  5",
                "   PmD_g_btPMachineBuffer[159] ✨측 장 력  6",
                "   PmD_g_btPMachineBuffer[160] ✨측 장 력  7",
                "   PmD_g_btPMachineBuffer[161] ✨측 장 력  8",
                "   PmD_g_btPMachineBuffer[162] ✨측 장 력  9",
                "   PmD_g_btPMachineBuffer[163] ✨측 장 력 10",
                "   PmD_g_btPMachineBuffer[164] ✨절 단 장 力",
                "   PmD_g_btPMachineBuffer[165] ✨조 첨 여 부",
                "   PmD_g_btPMachineBuffer[166] ✨조 첨 권 취",
                "   PmD_g_btPMachineBuffer[167] ✨조 첨 번 수",
                "   PmD_g_btPMachineBuffer[168] ✨조 첨 장 력",
                "   PmD_g_btPMachineBuffer[169] ✨마 분 여 부",
                "   PmD_g_btPMachineBuffer[170] ✨마 분 권 취",
                "   PmD_g_btPMachineBuffer[171] ✨마 분 번 수",
                "   PmD_g_btPMachineBuffer[172] ✨마 분 장 력",
                "   PmD_g_btPMachineBuffer[173] ✨가　　 열",
                "   PmD_g_btPMachineBuffer[174] ✨가　　 온",
                "   PmD_g_btPMachineBuffer[175] ✨가　　 강",
                "   PmD_g_btPMachineBuffer[176] ✨가　　 습",
                "   PmD_g_btPMachineBuffer[177] ✨가　　 수",
                "   PmD_g_btPMachineBuffer[178] ✨상대　습도",
                "   PmD_g_btPMachineBuffer[179] ✨Mpd　　거리",
                "   PmD_g_btPMachineBuffer[180] ✨Mpd　　각도",
                "   PmD_g_btPMachineBuffer[181] ✨x 축　좌표 ",
                "   PmD_g_btPMachineBuffer[182] ✨y 축　좌표 ",
                "   PmD_g_btPMachineBuffer[183] ✨z 축　좌표 "
            };
        }
    }
}
