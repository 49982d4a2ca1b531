using System;
using System.Collections;
using System.Linq;
using FlightQuest;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace RunSimulation
{
    public static partial class Program
    {
        /// <summary>
        /// Simulates every flight of one date along the converted routes and fills in the latitude
        /// and longitude of their logs. The mean cost is over the simulated flights, 0 when none is.
        /// </summary>
        public static DayResults runSimOnDate(simSettings s, FSharpMap<long, FlightQuest.FlightTypes.Instruction[]> instructions, string date)
        {
            var flights = Simulator.simulateFlights(s.simulationParameters, s.airports[date], s.airspace[date], s.weather[date], s.flights[date], instructions);
            var flightLogs = (from flight in flights select flight.Item2).ToArray();
            foreach (var log in flightLogs)
            {
                addLatLong(s, log);
            }
            var costs = (from flight in flights where flight.Item3 != null select CostModel.totalCost(flight.Item3.Value)).ToArray();
            var meanCost = costs.Length > 0 ? costs.Average() : 0.0;
            var flightCosts = (from flight in flights select Tuple.Create(flight.Item1, flight.Item3)).ToArray();
            return new DayResults(date, costs.Length, meanCost, flightLogs, flightCosts);
        }

        /// <summary>
        /// Orders two DayResults of the same date by flightCount, meanCost, flightLogs and
        /// flightCosts with F#'s generic comparison.
        /// </summary>
        internal static int compareDayResults(DayResults x, DayResults y, Unit unitVar)
        {
            return compareDayResultsWith(LanguagePrimitives.GenericComparer, x, y, unitVar);
        }

        /// <summary>
        /// As compareDayResults, with the given comparer.
        /// </summary>
        internal static int compareDayResultsWith(IComparer comp, DayResults x, DayResults y, Unit unitVar)
        {
            int order = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, x.flightCount, y.flightCount);
            if (order != 0)
            {
                return order;
            }
            order = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, x.meanCost, y.meanCost);
            if (order != 0)
            {
                return order;
            }
            order = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, x.flightLogs, y.flightLogs);
            if (order != 0)
            {
                return order;
            }
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, x.flightCosts, y.flightCosts);
        }

        /// <summary>
        /// Appends a day's flight costs to those gathered so far.
        /// </summary>
        internal static void accumulateCosts(FSharpRef<Tuple<long, FSharpOption<FlightQuest.CostModel.Costs>>[]> allCosts, DayResults day)
        {
            allCosts.contents = allCosts.contents.Concat(day.flightCosts).ToArray();
        }
    }
}
