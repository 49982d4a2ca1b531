/*
 * End-to-end tests that run the built program and its per-date routine against the sample files
 * under the data folder. Root is found once, by walking up from the test build directory. The
 * first test starts the program's dll as a separate process, feeds it three input lines, and
 * checks the console output and the log files it writes. The other tests call runRoutesOverDays on
 * two dates and check how DayResults sort and compare.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FlightQuest;
using Xunit;
using static RunSimulation.Program;

namespace RunSimulation.Tests
{
    public class ProgramTests
    {
        internal static readonly string Root = FindRoot();

        /// <summary>
        /// Climbs parent directories from the test build output until one holds data/routes.csv.
        /// </summary>
        static string FindRoot()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "data", "routes.csv")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }

        [Fact]
        public void UserScoresRoutesThenMissingNameThenQuits()
        {
            // Deleted first, so the assertions below only see files written by this run.
            var logs = new[] { "data/flightlog_routes_20130911.csv", "data/flightlog_routes_20130912.csv", "data/flightcosts_routes.csv" };
            foreach (var file in logs)
            {
                File.Delete(Path.Combine(Root, file));
            }
            // The test build's path relative to the tests folder is reused under src to reach the
            // program's own build output.
            var build = Path.GetRelativePath(Path.Combine(Root, "tests"), AppContext.BaseDirectory);
            var start = new ProcessStartInfo("dotnet", Path.Combine(Root, "src", build, "RunSimulation.dll"))
            {
                WorkingDirectory = Root,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using var process = Process.Start(start);
            // Scores routes.csv, then asks for a file that is absent, then sends an empty line to
            // end the run.
            process.StandardInput.Write("routes.csv\nmissing.csv\n\n");
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            Assert.Equal(0, process.ExitCode);
            Assert.Contains("Done with pre-simulation loads", output);
            Assert.Contains("Final Score: $", output);
            Assert.Contains("data/missing.csv does not exist.", output);
            Assert.All(logs.Take(2), file => Assert.True(File.ReadAllLines(Path.Combine(Root, file)).Length > 1, file));
            // A header plus seven rows, the same total as the 3 and 4 flights counted for the two
            // dates below.
            Assert.Equal(1 + 7, File.ReadAllLines(Path.Combine(Root, logs[2])).Length);
        }

        [Fact]
        public void RunRoutesOverDaysGivesOneResultPerDateInOrder()
        {
            var data = Path.Combine(Root, "data");
            // Listed out of order, to show results keep the order given rather than sorting.
            var dates = new[] { "20130912", "20130911" };
            var maps = Serialization.loadDateMaps(data + "/{0}/weather.csv", data + "/{0}/flights.csv",
                Serialization.loadAirportPartialFromFiles(data + "/airports.csv", data + "/landing.csv", data + "/taxi.csv"),
                data + "/{0}/ground_conditions.csv", data + "/{0}/actual_takeoffs.csv", data + "/{0}/actual_landings.csv",
                Serialization.loadZonesFromFile(data + "/restricted_zones.csv"), data + "/{0}/turbulent_zones.csv", dates);
            // Settings are built from the projection, the four per-date maps and the
            // configuration.
            var settings = new simSettings(Serialization.loadProjectionFromFile(data + "/projection.json"),
                maps.Item1, maps.Item2, maps.Item3, maps.Item4, Serialization.loadConfigurationFromFile(data + "/config.json"));

            var days = runRoutesOverDays(settings, dates, data + "/routes.csv");

            Assert.Equal(dates, days.Select(day => day.date));
            Assert.Equal(new[] { 3, 4 }, days.Select(day => day.flightCount));
            Assert.All(days, day => Assert.InRange(day.meanCost, 1.0, 100000.0));
            // The last entry of every log must be a landing with a filled-in latitude. The 30 to
            // 45 range is only met once latitude and longitude have been added to the logs.
            Assert.All(days.SelectMany(day => day.flightLogs).Select(log => log.Last()), entry =>
            {
                Assert.Equal(FlightTypes.FlightStatus.Landed, entry.Status);
                Assert.InRange(entry.Latitude, 30.0, 45.0);
            });
        }

        [Fact]
        public void DayResultsOrderByDateThenFlightCount()
        {
            DayResults Day(string date, int flightCount) =>
                new DayResults(date, flightCount, 1.0, new Microsoft.FSharp.Collections.FSharpList<FlightTypes.FlightLogEntry>[0], new Tuple<long, Microsoft.FSharp.Core.FSharpOption<CostModel.Costs>>[0]);
            var days = new[] { Day("20130912", 1), Day("20130911", 5), Day("20130911", 2) };

            // The expected order puts the date first and only then the flight count.
            Array.Sort(days);

            Assert.Equal(new[] { "20130911/2", "20130911/5", "20130912/1" }, days.Select(day => day.date + "/" + day.flightCount));
            // A separately built value with the same fields compares equal, so equality is by
            // content.
            Assert.Equal(Day("20130911", 2), days[0]);
        }
    }
}
