/*
 * Connects over ADS to the first route entry and registers a fixed list of PLC variable names. It
 * then runs two tasks until Ctrl+C: a reader that triggers a sum read each second and posts a
 * token to a channel, and a live console table that rebuilds its rows whenever it takes a token.
 * Both tasks share one cancellation source, which the key handler or a failed read cancels. After
 * both end, the channel is completed and the session disposed.
 */
using System.Threading.Channels;
using Spectre.Console;
using TwinCAT.Ads;
using SumSymbolTest;

/// <summary>
/// TwinCAT ADS SumSymbol 测试工具
/// </summary>
class Program
{
    /// <summary>
    /// 程序入口点
    /// </summary>
    /// <param name="args">命令行参数</param>
    static async Task Main(string[] args)
    {
        // 显示程序标题
        AnsiConsole.Write(new Text("TwinCAT ADS SumSymbol 测试工具").Justify(Justify.Center));
        AnsiConsole.Write(new Rule());

        // 定义PLC路由地址（根据实际情况修改）
        string[] testPlc = new string[]{
            "203.0.113.160.1.1",
            "203.0.113.163.1.1"
        };

        // 创建ADS连接
        var adsSum = new AdsSumSymbol();
        adsSum.AdsConnect(new AmsNetId(testPlc[0]), (int)AmsPort.SERVER_1);

        // 添加监控变量（支持多个，逗号分隔）
        AnsiConsole.Status()
            .Spinner(Spinner.Known.Star)
            .Start("添加监控变量",  ctx =>
            {
                // 添加多个变量（逗号分隔）
                string variablestring = "print,RdMachMessage,SetMachMessage,SetDriver,DriveringState,Automatic,MoveState,DrvState,StanderState,FullState,FullStateChanged,ManualStart,ManualFinish,AutoStart,AutoFinish,LzFail,LzFull,DDCurrentPos,DDArmLen,DDLengthDiff,DDCurveSize";//允许调机;当前消息;通讯消息;PLC驱动方式;PLC运行状态;手动/自动状态;驱动状态;大车/平移状态;标准化状态;满料状态;满料变化;手动动作开始;手动动作结束;自动动作开始;自动动作结束;装夹失败;装夹到位;倒垛位置;倒垛垛臂;垛臂偏差;倒垛曲线
                // A name list such as "a, b" yields "a" and " b", and the Trim below passes "b" to
                // the session while the message prints the untrimmed text.
                string[] symbols = variablestring.Split(',');
                foreach (var symbol in symbols)
                {
                    var result = adsSum.AddPlcSymbol(symbol.Trim());
                    // Markup.Escape stops square brackets in a name from being parsed as Spectre
                    // markup.
                    AnsiConsole.MarkupLine(result
                        ? $"[green]成功添加变量: {Markup.Escape(symbol)}[/]"
                        : $"[red]添加变量失败: {Markup.Escape(symbol)}[/]");
                }
            });
        
        // 创建结果表格
        var table = new Table().Border(TableBorder.Rounded);
        table.AddColumn("变量名");
        table.AddColumn("值");
        table.AddColumn("类型");

        // 启动数据读取通道（带缓冲）
        var cts = new CancellationTokenSource();
        // The channel only carries "UPDATE" tokens as change signals; being unbounded, WriteAsync
        // never waits on the UI side.
        var sumChannel = Channel.CreateUnbounded<string>();

        // 启动读取任务
        var readTask = Task.Run(async () =>
        {
            // Cancellation during WriteAsync or Task.Delay throws OperationCanceledException,
            // which ends the loop through the break below.
            while (!cts.Token.IsCancellationRequested)
            {
                try
                {
                    // Any exception other than cancellation also stops the UI task and faults
                    // readTask, which Task.WhenAll then rethrows.
                    adsSum.SumRead();
                    await sumChannel.Writer.WriteAsync("UPDATE", cts.Token);

                    // 控制读取频率（每秒1次）
                    await Task.Delay(1000, cts.Token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch
                {
                    cts.Cancel();
                    throw;
                }
            }
        }, cts.Token);

        // 启动UI更新任务
        var uiTask = Task.Run(async () =>
        {
            await AnsiConsole.Live(table)
                .StartAsync(async ctx =>
                {
                    while (!cts.Token.IsCancellationRequested)
                    {
                        try
                        {
                            // 非阻塞式检查更新
                            if (sumChannel.Reader.TryRead(out _))
                            {
                                // 清空表格（保留标题）
                                table.Rows.Clear();
                                
                                // 添加变量行
                                foreach (var symbol in adsSum._adsSession.GetAddedSymbols())
                                {
                                    // The value goes through GetValueByName and then GetSafeValue,
                                    // so a name the session cannot find shows as <NULL> rather
                                    // than failing the row.
                                    table.AddRow(
                                        $"[bold green]{Markup.Escape(symbol.Name)}[/]",
                                        $"[yellow]{Markup.Escape(GetSafeValue(adsSum.GetValueByName(symbol.Name)))}[/]",
                                        $"[blue]{Markup.Escape(symbol.TypeName)}[/]"
                                    );
                                }
                                
                                // 刷新显示
                                ctx.Refresh();
                            }
                            else
                            {
                                // 降低UI刷新频率
                                await Task.Delay(100, cts.Token);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancelling during the idle delay lands here, and the Refresh after
                            // the loop still draws the last table.
                            break;
                        }
                    }
                    
                    // 最终显示
                    ctx.Refresh();
                });
        }, cts.Token);

        // 等待中断信号
        Console.CancelKeyPress += (sender, e) =>
        {
            // Setting Cancel keeps the process alive so Task.WhenAll returns and the cleanup lines
            // run.
            e.Cancel = true;
            cts.Cancel();
            AnsiConsole.MarkupLine("[yellow]正在停止监控...[/]");
        };

        // 等待任务完成
        await Task.WhenAll(readTask, uiTask);

        // 清理资源
        cts.Dispose();
        // Completing the writer comes after both tasks have finished, so no WriteAsync can race
        // it.
        sumChannel.Writer.Complete();
        adsSum._adsSession.Dispose();
        
        AnsiConsole.MarkupLine("[green]程序已安全退出[/]");
    }

    /// <summary>
    /// 辅助方法：安全获取数值并格式化显示
    /// </summary>
    /// <param name="value">原始值</param>
    /// <returns>格式化后的字符串</returns>
    private static string GetSafeValue(object value)
    {
        if (value == null) return "<NULL>";

        try
        {
            switch (value)
            {
                // 处理字节数组
                case byte[] byteArray:
                    // BitConverter gives dash-separated hex pairs; for bytes 0x01 and 0xAB this
                    // yields "01-AB", shown as "01 AB".
                    return BitConverter.ToString(byteArray)
                        .Replace('-', ' ');
                // 处理浮点数
                case float f:
                    // Fixed four decimals, so 1.5f shows as "1.5000"; the current culture picks
                    // the decimal separator.
                    return f.ToString("F4");
                // 处理双精度浮点数
                case double d:
                    return d.ToString("F8");
                // 处理其他可转换为字符串的类型
                case IConvertible convertible:
                    // float and double are also IConvertible, so their cases must stay above this
                    // one to keep their fixed formats.
                    return Convert.ToString(convertible);
                // 后备处理
                default:
                    return value.ToString();
            }
        }
        catch (Exception ex)
        {
            // Formatting failures become text, so one bad value cannot throw out of the UI loop.
            return $"<格式错误: {ex.Message}>";
        }
    }
}
