/*
 * Unit tests for the flight simulator, cost model, routes loader and Lambert projection. Most
 * simulation tests go through Fly. Fly builds one airport and two flights, gives route
 * instructions only to flight 1 and returns that flight's result. The airspace zones and initial
 * fuel then decide which outcome a test expects: a landing, a crash in a restricted zone, a
 * turbulence cost or running out of fuel. The other tests call CostModel.flightCost, the CSV
 * instruction loader and the projection directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FlightQuest;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Xunit;

namespace RunSimulation.Tests
{
    public class FlightQuestTests
    {
        /// <summary>
        /// The tests use these values as 0.5 per pound of fuel and 1000 + 10 per unit of the
        /// entry's 100 for each hour late. 50000 is the crash or no-arrival charge, and 300 is the
        /// charge per hour in turbulence.
        /// </summary>
        static readonly CostParameters.CostParameters Prices = new CostParameters.CostParameters(0.5, 1000, 10, 50000, 300);

        /// <summary>
        /// A rectangle from 20 to 80 on the first axis and -10 to 10 on the second, at every
        /// altitude up to 60000. At 30 units per step, the path crosses it at the 30 and 60
        /// positions.
        /// </summary>
        static readonly Airspace.Zone Middle = new Airspace.Zone(0, 60000, new[] { Tuple.Create(20.0, -10.0), Tuple.Create(80.0, -10.0), Tuple.Create(80.0, 10.0), Tuple.Create(20.0, 10.0) });

        /// <summary>
        /// Flies flight 1 from (0, 0) at 10000 ft east to an airport at (100, 0) at 300 knots,
        /// 3 steps of 0.1 h and 30 lb each to its arrival zone; landing and taxi take 6 minutes each.
        /// </summary>
        static Tuple<long, FSharpList<FlightTypes.FlightLogEntry>, FSharpOption<CostModel.Costs>> Fly(Airspace.Airspace airspace, double initialFuel)
        {
            // One model serves as both landing and taxi, so each adds 0.1 h after the 0.3 h of
            // flight. That makes the expected 0.5 at the gate.
            var sixMinutes = new Arrival.ArrivalModel(6, 0, 0, 0, 0);
            var airports = new Dictionary<string, Tuple<Airport.Airport, Arrival.AirportEnvironment>>
            {
                ["KXYZ"] = Tuple.Create(new Airport.Airport(100, 0, 10, 10000, sixMinutes, sixMinutes), new Arrival.AirportEnvironment(10, 5, new double[0], new double[0])),
            };
            // The two entries differ only in id, so flight 2 shows what happens to a flight with
            // no instructions.
            var flights = new[]
            {
                Tuple.Create(new FlightEntry.FlightEntry(1, 0, 0, 10000, "KXYZ", 100, initialFuel, 1000, 0.4), Prices),
                Tuple.Create(new FlightEntry.FlightEntry(2, 0, 0, 10000, "KXYZ", 100, initialFuel, 1000, 0.4), Prices),
            };
            var instructions = MapModule.OfArray(new[] { Tuple.Create(1L, new[] { new FlightTypes.Instruction(100, 0, 5000, 300) }) });
            var results = Simulator.simulateFlights(new SimulationParameters.SimulationParameters(0.1, 100, 1, 1, true), airports, airspace, new Weather.WeatherState(new Tuple<double, double, double>[0]), flights, instructions);
            // Results follow the input order. A flight without instructions yields an empty log
            // and no cost.
            Assert.Equal(Tuple.Create(2L, FSharpList<FlightTypes.FlightLogEntry>.Empty, (FSharpOption<CostModel.Costs>)null), results[1]);
            return results[0];
        }

        static Airspace.Airspace Zones(Airspace.Zone[] restricted, Airspace.Zone[] turbulent) => new Airspace.Airspace(restricted, turbulent);

        [Fact]
        public void FlightLandsAndReachesGateAfterLandingAndTaxi()
        {
            var flight = Fly(Zones(new Airspace.Zone[0], new Airspace.Zone[0]), 5000);

            var gate = flight.Item2.Last();
            Assert.Equal(FlightTypes.FlightStatus.Landed, gate.Status);
            Assert.Equal(0.5, gate.ElapsedTime, 9);
            // 3 steps of 30 lb at 0.5 each.
            Assert.Equal(30 * 3 * 0.5, flight.Item3.Value.FuelCost, 9);
            // Elapsed 0.5 against the entry's 0.4 is 0.1 h late.
            Assert.Equal(0.1 * (1000 + 100 * 10), flight.Item3.Value.DelayCost, 9);
        }

        [Fact]
        public void RestrictedZoneCrashesAndPaysPenalty()
        {
            var flight = Fly(Zones(new[] { Middle }, new Airspace.Zone[0]), 5000);

            // The first step lands inside the zone, so the log holds one entry. The penalty then
            // appears as the delay cost.
            Assert.Equal(FlightTypes.FlightStatus.Crashed, flight.Item2.Single().Status);
            Assert.Equal(50000, flight.Item3.Value.DelayCost);
        }

        [Fact]
        public void TurbulentZoneCostsItsHours()
        {
            var flight = Fly(Zones(new Airspace.Zone[0], new[] { Middle }), 5000);

            Assert.Equal(FlightTypes.FlightStatus.Landed, flight.Item2.Last().Status);
            // Two 0.1 h steps fall inside the zone, at 300 each per hour.
            Assert.Equal(0.2 * 300, flight.Item3.Value.TurbulenceCost, 9);
        }

        [Fact]
        public void FuelExhaustionCrashes()
        {
            // With 1050 lb, two 30 lb steps leave 990, and the expected crash comes at 0.2 h.
            var flight = Fly(Zones(new Airspace.Zone[0], new Airspace.Zone[0]), 1050);

            var last = flight.Item2.Last();
            Assert.Equal(FlightTypes.FlightStatus.Crashed, last.Status);
            Assert.Equal(0.2, last.ElapsedTime, 9);
            Assert.Equal(50000, flight.Item3.Value.DelayCost);
        }

        [Fact]
        public void DelayCostLateEarlyAndWithoutArrival()
        {
            // Scheduled for 2.0, so arriving at 2.5 is 0.5 h late and 1.5 is early. Early arrival
            // costs nothing, and no arrival costs the full penalty.
            var entry = new FlightEntry.FlightEntry(1, 0, 0, 0, "KXYZ", 100, 5000, 1000, 2.0);

            Assert.Equal(0.5 * (1000 + 100 * 10), CostModel.flightCost(Prices, entry, 0, FSharpOption<double>.Some(2.5), 0).DelayCost);
            Assert.Equal(0, CostModel.flightCost(Prices, entry, 0, FSharpOption<double>.Some(1.5), 0).DelayCost);
            Assert.Equal(50000, CostModel.flightCost(Prices, entry, 0, FSharpOption<double>.None, 0).DelayCost);
        }

        [Fact]
        public void BadRoutesRowWarnsAndTheRestLoads()
        {
            var path = Path.GetTempFileName();
            // The third line of the file has a non-numeric latitude.
            File.WriteAllLines(path, new[] { "FlightId,Latitude,Longitude,Altitude,AirSpeed", "7,40,-90,30000,450", "7,forty,-91,30000,450", "7,41,-92,20000,400" });

            var result = Serialization.loadInstructionsFromFile(path);
            File.Delete(path);

            Assert.Contains("line 3", Assert.Single(result.Item2));
            // The good rows of flight 7 still load, in file order.
            Assert.Equal(new[] { -90.0, -92.0 }, result.Item1[7].Select(instruction => instruction.Longitude));
        }

        [Fact]
        public void LambertRoundTrip()
        {
            var projection = new LambertConverter.LambertProjection(39, 39, -96, 3440.065);

            var point = LambertConverter.toLambert(projection, 41.9786, -87.9048);
            var back = LambertConverter.fromLambert(projection, point.Item1, point.Item2);

            // Checked to one decimal, while the round trip must recover latitude and longitude to
            // nine.
            Assert.Equal(361.3, point.Item1, 1);
            Assert.Equal(41.9786, back.Item1, 9);
            Assert.Equal(-87.9048, back.Item2, 9);
        }
    }
}
