/*
 * Loads input paths from the application settings, then loads the shared and per-date simulation
 * inputs once and keeps prompting for route files to simulate over every configured date.
 * simSettings carries those loaded inputs into each run. runRoutesOverDays parses a routes file
 * once and calls runSimOnDate for each date, collecting one DayResults per date. execSub times
 * that run, prints a score weighted by flight count, and can write flight logs and costs. An empty
 * input line ends the prompt loop. Both record types give value-based equality and hashing, and
 * DayResults also orders by date first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FlightQuest;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace RunSimulation
{
    public static partial class Program
    {
        public static void timeStampPrint(Stopwatch sw, String message)
        {
            Console.WriteLine(String.Format("@{0} ms: {1}", sw.ElapsedMilliseconds, message));
        }

        #region simulation
        /// <summary>
        /// Immutable bundle of every input a simulation run reads: the projection, four
        /// string-keyed maps (weather, flights, airports, airspace) and the simulation parameters.
        /// main builds it once and reuses it for each routes file. Equality and hashing cover all
        /// six fields by value.
        /// </summary>
        [Serializable]
        public sealed class simSettings : IEquatable<simSettings>, IStructuralEquatable
        {
            /// <summary>
            /// Stores each argument as given, with no copying and no null checks, so callers share
            /// the same map and dictionary instances.
            /// </summary>
            public simSettings(FlightQuest.LambertConverter.LambertProjection projection, FSharpMap<string, FlightQuest.Weather.WeatherState> weather, FSharpMap<string, Tuple<FlightQuest.FlightEntry.FlightEntry, FlightQuest.CostParameters.CostParameters>[]> flights, FSharpMap<string, Dictionary<string, Tuple<FlightQuest.Airport.Airport, FlightQuest.Arrival.AirportEnvironment>>> airports, FSharpMap<string, FlightQuest.Airspace.Airspace> airspace, FlightQuest.SimulationParameters.SimulationParameters simulationParameters)
            {
                this._projection = projection;
                this._weather = weather;
                this._flights = flights;
                this._airports = airports;
                this._airspace = airspace;
                this._simulationParameters = simulationParameters;
            }

            /// <summary>
            /// Hashes with the supplied comparer. Fields are folded in from simulationParameters to
            /// projection, the reverse of their declaration order, so reordering these lines
            /// changes every hash value.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int hash = 0;
                    // Hash combine step: each field's hash is mixed into the running hash with
                    // shifts and the constant -1640531527, so field order matters; Equals must
                    // compare the same six fields for hashes to stay consistent with equality.
                    hash = -1640531527 + (simulationParameters.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpMap<string, FlightQuest.Airspace.Airspace>>(comp, airspace) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpMap<string, Dictionary<string, Tuple<FlightQuest.Airport.Airport, FlightQuest.Arrival.AirportEnvironment>>>>(comp, airports) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpMap<string, Tuple<FlightQuest.FlightEntry.FlightEntry, FlightQuest.CostParameters.CostParameters>[]>>(comp, flights) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpMap<string, FlightQuest.Weather.WeatherState>>(comp, weather) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (projection.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                return 0;
            }

            /// <summary>
            /// Delegates to the comparer overload with F#'s generic equality comparer, so the
            /// default hash follows the same structural rules the Equals overloads use.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Returns false for null or any non-simSettings object. Otherwise compares fields in
            /// declaration order, from projection to simulationParameters, and stops at the first
            /// mismatch; the nested maps, dictionaries and arrays are compared through the given
            /// comparer.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    var sim = obj as simSettings;
                    if (sim != null)
                    {
                        if (projection.Equals(sim.projection, comp))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpMap<string, FlightQuest.Weather.WeatherState>>(comp, weather, sim.weather))
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpMap<string, Tuple<FlightQuest.FlightEntry.FlightEntry, FlightQuest.CostParameters.CostParameters>[]>>(comp, flights, sim.flights))
                                {
                                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpMap<string, Dictionary<string, Tuple<FlightQuest.Airport.Airport, FlightQuest.Arrival.AirportEnvironment>>>>(comp, airports, sim.airports))
                                    {
                                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpMap<string, FlightQuest.Airspace.Airspace>>(comp, airspace, sim.airspace))
                                        {
                                            return simulationParameters.Equals(sim.simulationParameters, comp);
                                        }
                                        return false;
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }
            /// <summary>
            /// Typed equality with the same field order and short-circuiting as the comparer
            /// overload, but it uses the equivalence-relation form of F# generic equality instead
            /// of an external comparer.
            /// </summary>
            public bool Equals(simSettings obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (projection.Equals(obj.projection))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpMap<string, FlightQuest.Weather.WeatherState>>(weather, obj.weather))
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpMap<string, Tuple<FlightQuest.FlightEntry.FlightEntry, FlightQuest.CostParameters.CostParameters>[]>>(flights, obj.flights))
                                {
                                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpMap<string, Dictionary<string, Tuple<FlightQuest.Airport.Airport, FlightQuest.Arrival.AirportEnvironment>>>>(airports, obj.airports))
                                    {
                                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpMap<string, FlightQuest.Airspace.Airspace>>(airspace, obj.airspace))
                                        {
                                            return simulationParameters.Equals(obj.simulationParameters);
                                        }
                                        return false;
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            /// <summary>
            /// A null or differently typed argument gives false; a simSettings is routed to the
            /// typed Equals.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                var sim = obj as simSettings;
                if (sim != null)
                {
                    return Equals(sim);
                }
                return false;
            }

            /// <summary>
            /// Backing fields are hidden from the debugger; the lowercase read-only properties
            /// below expose them.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FlightQuest.LambertConverter.LambertProjection _projection;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpMap<string, FlightQuest.Weather.WeatherState> _weather;
            /// <summary>
            /// Each flights value is an array pairing a flight entry with its cost parameters.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpMap<string, Tuple<FlightQuest.FlightEntry.FlightEntry, FlightQuest.CostParameters.CostParameters>[]> _flights;
            /// <summary>
            /// Each airports value is a mutable Dictionary, so two simSettings can share it and see
            /// each other's changes to it.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpMap<string, Dictionary<string, Tuple<FlightQuest.Airport.Airport, FlightQuest.Arrival.AirportEnvironment>>> _airports;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpMap<string, FlightQuest.Airspace.Airspace> _airspace;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FlightQuest.SimulationParameters.SimulationParameters _simulationParameters;

            /// <summary>
            /// The CompilationMapping indices 0 to 5 give the F# record field order, and the
            /// equality code above compares fields in that order.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public FlightQuest.LambertConverter.LambertProjection projection { get { return this._projection; } }
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public FSharpMap<string, FlightQuest.Weather.WeatherState> weather { get { return this._weather; } }
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public FSharpMap<string, Tuple<FlightQuest.FlightEntry.FlightEntry, FlightQuest.CostParameters.CostParameters>[]> flights { get { return this._flights; } }
            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public FSharpMap<string, Dictionary<string, Tuple<FlightQuest.Airport.Airport, FlightQuest.Arrival.AirportEnvironment>>> airports { get { return this._airports; } }
            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public FSharpMap<string, FlightQuest.Airspace.Airspace> airspace { get { return this._airspace; } }
            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public FlightQuest.SimulationParameters.SimulationParameters simulationParameters { get { return this._simulationParameters; } }
        }
        /// <summary>
        /// Outcome of simulating one date: the date string, flight count, mean cost, an array of
        /// log-entry lists, and an array of (long, optional Costs) pairs. It supports equality,
        /// hashing and ordering, and ordering compares the date first.
        /// </summary>
        [Serializable]
        public sealed class DayResults : IEquatable<DayResults>, IStructuralEquatable, IComparable<DayResults>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Stores the arrays by reference; they are not copied.
            /// </summary>
            public DayResults(string date, int flightCount, double meanCost, FSharpList<FlightQuest.FlightTypes.FlightLogEntry>[] flightLogs, Tuple<long, FSharpOption<FlightQuest.CostModel.Costs>>[] flightCosts)
            {
                this._date = date;
                this._flightCount = flightCount;
                this._meanCost = meanCost;
                this._flightLogs = flightLogs;
                this._flightCosts = flightCosts;
            }

            /// <summary>
            /// Orders first by an ordinal comparison of the date strings and returns that result as
            /// soon as it is nonzero, so the sign matters but the magnitude may be any value. For
            /// example, "b" against "a" returns at once without looking at other fields. Only equal
            /// dates fall through to compareDayResults. A null argument sorts before this instance,
            /// so the method returns 1.
            /// </summary>
            public int CompareTo(DayResults obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int order;
                        order = string.CompareOrdinal(date, obj.date);
                        if (order < 0)
                        {
                            return order;
                        }
                        if (order > 0)
                        {
                            return order;
                        }
                        return compareDayResults(this, obj, null);
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }
            /// <summary>
            /// The cast throws InvalidCastException for a non-DayResults argument; a null argument
            /// casts to null and takes the null branch above.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((DayResults)obj);
            }

            /// <summary>
            /// Same date-first rule as the typed CompareTo, but ties go to compareDayResultsWith
            /// with the supplied comparer.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                var dayresults = (DayResults)obj;
                if (this != null)
                {
                    if (dayresults != null)
                    {
                        int order = string.CompareOrdinal(date, dayresults.date);
                        if (order < 0)
                        {
                            return order;
                        }
                        if (order > 0)
                        {
                            return order;
                        }
                        return compareDayResultsWith(comp, this, dayresults, null);
                    }
                    return 1;
                }
                if (dayresults != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Folds in flightCosts, flightLogs, meanCost, flightCount and date, the reverse of
            /// their declaration order. Only the arrays and the double use the supplied comparer;
            /// the count is added as a raw int and the date uses the string's own hash, with null
            /// mapped to 0.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    var hash = 0;
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Tuple<long, FSharpOption<FlightQuest.CostModel.Costs>>[]>(comp, flightCosts) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpList<FlightQuest.FlightTypes.FlightLogEntry>[]>(comp, flightLogs) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, meanCost) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (flightCount + ((hash << 6) + (hash >> 2)));
                    int dateHash;
                    if (date != null)
                    {
                        dateHash = date.GetHashCode();
                    }
                    else
                    {
                        dateHash = 0;
                    }
                    hash = -1640531527 + (dateHash + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                return 0;
            }

            /// <summary>
            /// Uses F#'s generic equality comparer, so the default hash agrees with the structural
            /// Equals overloads.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Compares the date with string.Equals, which is ordinal and case-sensitive, then the
            /// count, then the mean with ==. Under this overload two NaN means are never equal,
            /// while the typed Equals below treats them as equal. The arrays are compared last,
            /// through the supplied comparer.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    var dayresults = obj as DayResults;
                    if (dayresults != null)
                    {
                        if (string.Equals(date, dayresults.date))
                        {
                            if (flightCount == dayresults.flightCount)
                            {
                                if (meanCost == dayresults.meanCost)
                                {
                                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpList<FlightQuest.FlightTypes.FlightLogEntry>[]>(comp, flightLogs, dayresults.flightLogs))
                                    {
                                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Tuple<long, FSharpOption<FlightQuest.CostModel.Costs>>[]>(comp, flightCosts, dayresults.flightCosts);
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            /// <summary>
            /// Typed equality checks date, count and mean before the arrays, so the cheap scalar
            /// checks reject most mismatches before any element-by-element comparison.
            /// </summary>
            public bool Equals(DayResults obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (string.Equals(date, obj.date))
                        {
                            if (flightCount == obj.flightCount)
                            {
                                var mean = meanCost;
                                var otherMean = obj.meanCost;
                                bool bothNaN;
                                // NaN handling: mean != mean is true only when mean is NaN, and
                                // !(otherMean == otherMean) only when otherMean is NaN, so bothNaN
                                // holds when both are NaN and two NaN means count as equal; any
                                // other pair is compared with ==.
                                if (mean != mean)
                                {
                                    bothNaN = !(otherMean == otherMean);
                                }
                                else
                                {
                                    bothNaN = false;
                                }
                                bool meansEqual;
                                if (bothNaN)
                                {
                                    meansEqual = true;
                                }
                                else
                                {
                                    meansEqual = mean == otherMean;
                                }
                                if (meansEqual)
                                {
                                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<FlightQuest.FlightTypes.FlightLogEntry>[]>(flightLogs, obj.flightLogs))
                                    {
                                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Tuple<long, FSharpOption<FlightQuest.CostModel.Costs>>[]>(flightCosts, obj.flightCosts);
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            /// <summary>
            /// Null or a non-DayResults object gives false; a DayResults goes to the typed Equals.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                var dayresults = obj as DayResults;
                if (dayresults != null)
                {
                    return Equals(dayresults);
                }
                return false;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _date;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _flightCount;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly double _meanCost;
            /// <summary>
            /// One FSharpList of log entries per array element; addLatLong works on one such list
            /// at a time.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpList<FlightQuest.FlightTypes.FlightLogEntry>[] _flightLogs;
            /// <summary>
            /// Each pair holds a long and an optional Costs value, which may be None.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Tuple<long, FSharpOption<FlightQuest.CostModel.Costs>>[] _flightCosts;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string date { get { return this._date; } }
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public int flightCount { get { return this._flightCount; } }
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public double meanCost { get { return this._meanCost; } }
            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public FSharpList<FlightQuest.FlightTypes.FlightLogEntry>[] flightLogs { get { return this._flightLogs; } }
            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public Tuple<long, FSharpOption<FlightQuest.CostModel.Costs>>[] flightCosts { get { return this._flightCosts; } }
        }
        /// <summary>
        /// Converts each entry's Easting and Northing back through the projection and writes the
        /// results into that same entry. Item1 of the result becomes the latitude, and Item2
        /// becomes the longitude after Units.boundAngle. Because the entries are changed in place,
        /// every holder of this list sees the new values.
        /// </summary>
        internal static void addLatLong(simSettings s, FSharpList<FlightQuest.FlightTypes.FlightLogEntry> flight)
        {
            foreach (var entry in flight)
            {
                var latLong = LambertConverter.fromLambert(s.projection, entry.Easting, entry.Northing);
                entry.Latitude = latLong.Item1;
                entry.Longitude = Units.boundAngle(latLong.Item2);
            }
        }
        /// <summary>
        /// Loads and converts the routes file once, then simulates each date in order with the same
        /// converted instructions, so results[i] always belongs to dates[i].
        /// </summary>
        public static DayResults[] runRoutesOverDays(simSettings s, string[] dates, string routesFile)
        {
            var loaded = FlightQuest.Serialization.loadInstructionsFromFile(routesFile);
            var rawInstructions = loaded.Item1;
            // Parse warnings are only counted and printed as a total; the run continues with
            // whatever instructions were parsed.
            if (loaded.Item2.Length > 0)
                Console.WriteLine("{0} instruction parse warnings", loaded.Item2.Length);

            // Raw instructions are converted with the run's projection, so the same file can give
            // different instructions under a different projection.
            var instructions =
                FlightQuest.InstructionParser.ConvertRawInstructions(s.projection, rawInstructions);

            // This check runs after the file is loaded and parsed, so a null dates array still
            // reads the routes file before the exception is thrown.
            if (dates == null){
                throw new ArgumentNullException("array");}

            DayResults[] results = new DayResults[dates.Length];
            // Upper bound is inclusive; with an empty dates array lastIndex is -1, the loop body
            // never runs, and an empty result array is returned.
            int lastIndex = dates.Length - 1;
            if (lastIndex >= 0)
            {
                int i = 0;
                do
                {
                    // Dates run one at a time here, not in parallel, and each call gets the shared
                    // settings and instruction set.
                    results[i] = runSimOnDate(s, instructions, dates[i]);
                    i++;
                }
                while (i != lastIndex + 1);
            }
            return results;
        }
        /// <summary>
        /// Runs one routes file over all dates, prints the elapsed time and a score weighted by
        /// flight count, and then, if the simulation parameters ask for it, writes per-day flight
        /// logs and one combined cost file. subName is used only to build output file names;
        /// subLocation is the path that is read.
        /// </summary>
        internal static void execSub(
            string flightLogFiles,
            string flightCostFile,
            string[] dates,
            Stopwatch sw,
            FlightQuest.SimulationParameters.SimulationParameters simulationParameters,
            simSettings config,
            string subName,
            string subLocation,
            Unit unitVar)
        {
            // Restarting the shared stopwatch makes the printed seconds cover only
            // runRoutesOverDays, not the loading done earlier in main.
            sw.Restart();
            DayResults[] clientSideSimRes = runRoutesOverDays(config, dates, subLocation);
            sw.Stop();
            PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<double, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<double, Unit>, TextWriter, Unit, Unit, double>("%f seconds elapsed simulating")).Invoke(sw.Elapsed.TotalSeconds);

            // Compute mean score
            if (clientSideSimRes == null)
            {
                throw new ArgumentNullException("array");
            }
            int totalFlights = 0;
            int i = 0;
            while (i < clientSideSimRes.Length)
            {
                // checked makes an int overflow of the running total throw OverflowException
                // instead of wrapping.
                totalFlights = checked(totalFlights + clientSideSimRes[i].flightCount);
                i++;
            }
            if (clientSideSimRes == null)
            {
                throw new ArgumentNullException("array");
            }
            // Multiplying each day's mean by its flight count gives that day's total cost, so the
            // final score is weighted by flights. For example, 10 flights at a mean of 100 and 30
            // flights at a mean of 200 give 7000 / 40 = 175, not the plain average of 150.
            double totalCost = 0.0;
            i = 0;
            while (i < clientSideSimRes.Length)
            {
                var day = clientSideSimRes[i];
                totalCost = totalCost + day.flightCount * day.meanCost;
                i++;
            }
            // Total flights across all days; an empty dates array, or days with zero flights,
            // leaves totalFlights at 0, so the division yields NaN (or infinity) rather than
            // throwing.
            double meanScore = totalCost / totalFlights;
            // The format's %s receives Environment.NewLine, and the call also ends the line, so
            // the score line is followed by a blank line, e.g. "Final Score: $175.00".
            FSharpFunc<double, string>.InvokeFast(PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<double, FSharpFunc<string, Unit>>>(Console.Out, new PrintfFormat<FSharpFunc<double, FSharpFunc<string, Unit>>, TextWriter, Unit, Unit, Tuple<double, string>>("Final Score: $%.2f %s")), meanScore, Environment.NewLine);

            // Write flight logs to file
            if (simulationParameters.RecordFlightLog)
            {
                PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Writing flight logs"));

                // Builds a file-name stem from the entered route name: every '/' becomes '-' and
                // every ".csv" is removed, e.g. "runs/a.csv" becomes "runs-a".
                var base_name = subName.Replace('/', '-').Replace(".csv", "");

                // Days are written concurrently. Each path comes from the flightLogFiles format
                // with {0} as the stem and {1} as the day's date, so two days with the same date
                // string would format to the same path.
                ArrayModule.Parallel.Iterate(
                    FSharpFunc<DayResults, Unit>.FromConverter(new Converter<DayResults, Unit>(day =>
                    {
                        FlightQuest.Serialization.saveFlightLogToFile(string.Format(flightLogFiles, base_name, day.date), day.flightLogs);
                        // F# represents the unit value as null, so returning null completes the
                        // Unit-typed converter.
                        return null;
                    })),
                    clientSideSimRes);

                // allCosts is a mutable ref cell that starts as an empty array. accumulateCosts
                // receives it with each day in date order, and whatever it holds in contents at
                // the end is written out below.
                FSharpRef<Tuple<long, FSharpOption<FlightQuest.CostModel.Costs>>[]> allCosts = new FSharpRef<Tuple<long, FSharpOption<FlightQuest.CostModel.Costs>>[]>(new Tuple<long, FSharpOption<FlightQuest.CostModel.Costs>>[0]);
                if (clientSideSimRes == null)
                {
                    throw new ArgumentNullException("array");
                }
                int lastIndex = clientSideSimRes.Length - 1;
                i = 0;
                if (lastIndex >= 0)
                {
                    do
                    {
                        accumulateCosts(allCosts, clientSideSimRes[i]);
                        i++;
                    }
                    while (i != lastIndex + 1);
                }
                // The cost file format takes only the stem as {0}, so every date's costs for this
                // routes file go into one file.
                FlightQuest.Serialization.saveFlightCostsToFile(string.Format(flightCostFile, base_name), allCosts.contents);
            }
        }
        #endregion

        #region Entry Point
        /// <summary>
        /// Returns main's exit code unchanged.
        /// </summary>
        private static int Main(string[] args)
        {
            return main(args);
        }

        /// <summary>
        /// Each configured path is basePath joined to a setting by plain string concatenation, with
        /// no separator added, so the separator must come from one of the two values. A missing key
        /// yields null, which concatenates as empty and leaves just basePath. In the prompt loop,
        /// by contrast, "/" is inserted explicitly.
        /// </summary>
        [EntryPoint]
        public static int main(string[] argv) {
            // Config Paths
            var replayPath = true;
            var basePath = ConfigurationManager.AppSettings["basePath"];
            var configFile = basePath + ConfigurationManager.AppSettings["configFile"];

            // Read provided paths
            var projectionFile = basePath + ConfigurationManager.AppSettings["projectionFile"];
            var airportsFile = basePath + ConfigurationManager.AppSettings["airportsFile"];
            var landingFile = basePath + ConfigurationManager.AppSettings["landingFile"];
            var taxiFile = basePath + ConfigurationManager.AppSettings["taxiFile"];
            var restrictedZonesFile = basePath + ConfigurationManager.AppSettings["restrictedZonesFile"];
            var weatherFiles = basePath + ConfigurationManager.AppSettings["weatherFiles"];
            var flightFiles = basePath + ConfigurationManager.AppSettings["flightFiles"];
            var groundConditionFiles = basePath + ConfigurationManager.AppSettings["groundConditionFiles"];
            var actualTakeoffFiles = basePath + ConfigurationManager.AppSettings["actualTakeoffFiles"];
            var actualLandingFiles = basePath + ConfigurationManager.AppSettings["actualLandingFiles"];

            bool writeFlightLog = false;
            // TryParse leaves writeFlightLog false when the setting is missing or is not "true" or
            // "false".
            bool.TryParse(ConfigurationManager.AppSettings["writeFlightLog"], out writeFlightLog);
            
            var flightLogFiles = basePath + ConfigurationManager.AppSettings["flightLogFiles"];
            var flightCostFile = basePath + ConfigurationManager.AppSettings["flightCostsFile"];
            var turbulentZonesFile = basePath + ConfigurationManager.AppSettings["turbulentZonesFiles"];
            var dateStrings = ConfigurationManager.AppSettings["dates"];
            // StringSplitOptions.None keeps empty pieces, so two adjacent separators produce an
            // empty date string after trimming. A missing "dates" setting makes dateStrings null,
            // and the Split call then throws NullReferenceException.
            var dates = (from date in dateStrings.Split(FlightQuest.ParseUtilities.Csv.CellSeparators, StringSplitOptions.None) select date.Trim()).ToArray();

            // Started here, so every timeStampPrint below reports time since configuration reading
            // finished.
            var sw = Stopwatch.StartNew();
            
            timeStampPrint(sw, "Loading configuration, projection, airports");
            // Common initialization
            var simulationParameters = FlightQuest.Serialization.loadConfigurationFromFile(configFile);
            var restrictedZones = FlightQuest.Serialization.loadZonesFromFile(restrictedZonesFile);
            var projection = FlightQuest.Serialization.loadProjectionFromFile(projectionFile);
            var basicAirports = FlightQuest.Serialization.loadAirportPartialFromFiles(airportsFile, landingFile, taxiFile);

            timeStampPrint(sw, "Loading date-specific info ");
            // Builds the per-date maps from the file settings, the basic airports, the restricted
            // zones and the date list. The tuple order (weather, flights, airports, airspace)
            // matches the simSettings constructor arguments below.
            var maps = FlightQuest.Serialization.loadDateMaps(weatherFiles, flightFiles, basicAirports, groundConditionFiles, actualTakeoffFiles, actualLandingFiles, restrictedZones, turbulentZonesFile, dates);
            var weather = maps.Item1;
            var flights = maps.Item2;
            var airports = maps.Item3;
            var airspace = maps.Item4;
            // Built once; every routes file entered below is simulated against these same loaded
            // inputs.
            var replaySettings = new simSettings(projection, weather, flights, airports, airspace, simulationParameters);
            timeStampPrint(sw, "Done with pre-simulation loads");

            PrintfModule.PrintFormatLineToTextWriter<Unit>(Console.Out, new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("-----------------------------------------------"));
            // Each pass reads one line. Null at end of input or an empty line stops the loop; a
            // missing file prints a message and prompts again. Whitespace-only input is not empty,
            // so it is tried as a file name.
            while (replayPath)
            {
                PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("Enter csv routes file name from %s/")).Invoke(basePath);
                var routesFileStr = Console.ReadLine();
                var routesFile = basePath + "/" + routesFileStr;
                if (string.IsNullOrEmpty(routesFileStr))
                {
                    replayPath = false;
                }
                else
                {
                    if (File.Exists(routesFile) != true)
                    {
                        PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Out, new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("%s does not exist.")).Invoke(routesFile);
                    }
                    else
                    {
                        // The raw entered name is passed as the output name stem and the full path
                        // as the file to read; null is passed as the unit argument. An exception
                        // thrown inside execSub is not caught here, so it ends the program.
                        execSub(flightLogFiles, flightCostFile, dates, sw, simulationParameters, replaySettings, routesFileStr, routesFile, null);
                    }
                }
            }
            // Reached only when the prompt loop ends, and it returns 0.
            return 0;
        }
        #endregion
    }
}
