// Stand-in for the maker's device library TifBase (not served by any registry): test statistics.
using NLog;
using TifBase.TestSuite;

namespace TifBase.Statistics;

public class StatisticService
{
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    public TestCaseStatisticsCollector TestCaseStatisticsCollector { get; } = new();

    /// <summary>Logs the outcome of a run together with the counts collected so far.</summary>
    public Task SummarizeTestResult(string name, bool? pass)
    {
        var results = TestCaseStatisticsCollector.Results;
        _logger.Info($"{name}: {(pass == true ? "passed" : "failed")} ({results.Count(r => r.Pass == true)} of {results.Count} runs passed)");
        return Task.CompletedTask;
    }
}
