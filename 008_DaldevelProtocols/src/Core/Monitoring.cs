/*
 * Reads one monitoring response made of a CPU counter line followed by four "label: number" memory
 * lines, ending at a marker string. It sets CpuLoad, MemLoad and SwapLoad as fractions between 0
 * and 1. CPU load is measured from the counter totals saved by the previous call, so the first
 * call measures from wherever the counters started. Malformed input throws FailException.
 */
using System.Text.RegularExpressions;

namespace Daldevel.Protocols.Core;

public class Monitoring
{
    /// <summary>
    /// Totals saved from the previous response, so that each call measures only the counters'
    /// growth since then.
    /// </summary>
    private ulong lastIdle;
    private ulong lastUsage;

    public float CpuLoad { get; private set; }

    public float MemLoad { get; private set; }

    public float SwapLoad { get; private set; }

    public int ParseData(Span<byte> data)
    {
        const string responseTerminator = "RdmMonResponse";

        if (data.Length <= 0)
        {
            return 0;
        }

        var response = System.Text.Encoding.UTF8.GetString(data);

        var index = response.IndexOf(responseTerminator);

        // With no marker yet, 0 is returned and no state changes.
        if (index < 0)
        {
            return 0;
        }

        // Only the text before the marker is parsed.
        var statistics = response.Substring(0, index).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        var line = 0;

        if (statistics.Length == 0)
        {
            throw new FailException(CompletionCode.FAIL);
        }

        // The first line must carry at least eight counters, read in the order user, nice, system,
        // idle, iowait, irq, softirq and steal.
        var cpuMatch = Regex.Match(statistics[line++], @"\s*cpu\s+(\d+)\s+(\d+)\s+(\d+)\s+(\d+)\s+(\d+)\s+(\d+)\s+(\d+)\s+(\d+)", RegexOptions.IgnoreCase);

        if (!cpuMatch.Success)
        {
            throw new FailException(CompletionCode.FAIL);
        }

        var user = ulong.Parse(cpuMatch.Groups[1].Value);
        var nice = ulong.Parse(cpuMatch.Groups[2].Value);
        var sys = ulong.Parse(cpuMatch.Groups[3].Value);
        var idle = ulong.Parse(cpuMatch.Groups[4].Value);
        var iowait = ulong.Parse(cpuMatch.Groups[5].Value);
        var irq = ulong.Parse(cpuMatch.Groups[6].Value);
        var softIrq = ulong.Parse(cpuMatch.Groups[7].Value);
        var steal = ulong.Parse(cpuMatch.Groups[8].Value);

        // Example: earlier totals idle 1000 and usage 500, now 1300 and 600, give progress of 300
        // and 100, so CpuLoad is 100/400 = 0.25.
        var idleMetric = idle + iowait;
        var usageMetric = user + nice + sys + irq + softIrq + steal;
        var idleProgress = idleMetric - lastIdle;
        var usageProgress = usageMetric - lastUsage;

        // Should never happen under normal conditions
        if (usageProgress + idleProgress == 0)
        {
            throw new FailException(CompletionCode.FAIL);
        }

        this.CpuLoad = (float)usageProgress / (usageProgress + idleProgress);

        lastIdle = idleMetric;
        lastUsage = usageMetric;

        // Assign a tag to each row without depending on the order of rows in parsed input
        ulong memTotal = 0, memFree = 0, swapTotal = 0, swapFree = 0;

        // Exactly four lines are read, in any order. A label matching none of the four names still
        // uses up a slot, leaving that value at 0.
        for (var i = 0; i < 4; i++)
        {
            if (line >= statistics.Length)
            {
                throw new FailException(CompletionCode.FAIL);
            }

            var row = Regex.Match(statistics[line++], @"^\s*(\w+):\s+(\d+)", RegexOptions.IgnoreCase);

            if (!row.Success)
            {
                throw new FailException(CompletionCode.FAIL);
            }

            var label = row.Groups[1].Value;
            var size = ulong.Parse(row.Groups[2].Value);

            if (label.Equals("memtotal", StringComparison.OrdinalIgnoreCase))
            {
                memTotal = size;
            }
            else if (label.Equals("memfree", StringComparison.OrdinalIgnoreCase))
            {
                memFree = size;
            }
            else if (label.Equals("swaptotal", StringComparison.OrdinalIgnoreCase))
            {
                swapTotal = size;
            }
            else if (label.Equals("swapfree", StringComparison.OrdinalIgnoreCase))
            {
                swapFree = size;
            }
        }

        // A zero total leaves the previous load unchanged. Example: memTotal 8000 and memFree 2000
        // give MemLoad 0.75.
        if (memTotal > 0)
        {
            this.MemLoad = (float)(memTotal - memFree) / memTotal;
        }

        if (swapTotal > 0)
        {
            this.SwapLoad = (float)(swapTotal - swapFree) / swapTotal;
        }

        // The whole buffer counts as consumed, including any bytes after the marker.
        return data.Length;
    }
}
