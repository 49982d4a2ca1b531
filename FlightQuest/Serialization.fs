/// Loading of the data files and routes, and writing of flight logs and costs.
module FlightQuest.Serialization

open System
open System.Collections.Generic
open System.Globalization
open System.IO
open System.Text.Json
open FlightQuest.Airport
open FlightQuest.Airspace
open FlightQuest.Arrival
open FlightQuest.CostParameters
open FlightQuest.FlightEntry
open FlightQuest.FlightTypes
open FlightQuest.ParseUtilities

let private rows path = Csv.readRows path |> Array.map snd

let private cell (value: float) = value.ToString(CultureInfo.InvariantCulture)

/// The simulation parameters from a JSON object with the record's field names.
let loadConfigurationFromFile (path: string) =
    JsonSerializer.Deserialize<SimulationParameters.SimulationParameters>(File.ReadAllText path)

/// The projection from a JSON object with the record's field names.
let loadProjectionFromFile (path: string) =
    JsonSerializer.Deserialize<LambertConverter.LambertProjection>(File.ReadAllText path)

/// Zones from rows LowerAltitude,UpperAltitude,Vertices, the vertices as easting:northing pairs separated by spaces.
let loadZonesFromFile path =
    rows path
    |> Array.map (fun cells ->
        { LowerAltitude = float cells.[0]
          UpperAltitude = float cells.[1]
          Vertices =
            cells.[2].Split(' ', StringSplitOptions.RemoveEmptyEntries)
            |> Array.map (fun vertex ->
                let point = vertex.Split ':'
                float point.[0], float point.[1]) })

/// Arrival models by airport code from rows Code,Intercept,Visibility,WindSpeed,Takeoffs,Landings.
let private loadArrivalModels path =
    rows path
    |> Array.map (fun cells ->
        cells.[0],
        ({ Intercept = float cells.[1]
           Visibility = float cells.[2]
           WindSpeed = float cells.[3]
           Takeoffs = float cells.[4]
           Landings = float cells.[5] }: ArrivalModel))
    |> dict

/// Airports by code from rows Code,Easting,Northing,ArrivalDistance,ArrivalAltitude, with their landing and taxi models.
let loadAirportPartialFromFiles airportsFile landingFile taxiFile =
    let landing, taxi = loadArrivalModels landingFile, loadArrivalModels taxiFile
    let airports = Dictionary<string, Airport>()
    for cells in rows airportsFile do
        airports.[cells.[0]] <-
            { Easting = float cells.[1]
              Northing = float cells.[2]
              ArrivalDistance = float cells.[3]
              ArrivalAltitude = float cells.[4]
              Landing = landing.[cells.[0]]
              Taxi = taxi.[cells.[0]] }
    airports

/// Each date's weather, flights with their cost parameters, airports with their environment, and airspace
/// (the restricted zones with that day's turbulent zones); every pattern is formatted with the date.
let loadDateMaps
    weatherFiles
    flightFiles
    (basicAirports: Dictionary<string, Airport>)
    groundConditionFiles
    actualTakeoffFiles
    actualLandingFiles
    restrictedZones
    turbulentZonesFile
    (dates: string[])
    =
    let byDate load = dates |> Array.map (fun date -> date, load (fun (pattern: string) -> String.Format(pattern, date))) |> Map.ofArray
    let weather =
        byDate (fun file ->
            ({ Winds = rows (file weatherFiles) |> Array.map (fun cells -> float cells.[0], float cells.[1], float cells.[2]) }: Weather.WeatherState))
    let flights =
        byDate (fun file ->
            rows (file flightFiles)
            |> Array.map (fun cells ->
                ({ Id = int64 cells.[0]
                   Easting = float cells.[1]
                   Northing = float cells.[2]
                   Altitude = float cells.[3]
                   ArrivalAirport = cells.[4]
                   Passengers = int cells.[5]
                   InitialFuel = float cells.[6]
                   ConsumedFuel = float cells.[7]
                   ScheduledGateArrivalTime = float cells.[8] }: FlightEntry),
                ({ FuelCost = float cells.[9]
                   HourlyDelayCost = float cells.[10]
                   PassengerDelayCost = float cells.[11]
                   NonArrivalPenalty = float cells.[12]
                   TurbulenceCost = float cells.[13] }: CostParameters)))
    let airports =
        byDate (fun file ->
            let conditions = rows (file groundConditionFiles) |> Array.map (fun cells -> cells.[0], (float cells.[1], float cells.[2])) |> dict
            let events pattern = rows (file pattern) |> Array.map (fun cells -> cells.[0], float cells.[1])
            let takeoffs, landings = events actualTakeoffFiles, events actualLandingFiles
            let timesAt code = Array.filter (fst >> (=) code) >> Array.map snd
            let result = Dictionary<string, Airport * AirportEnvironment>()
            for KeyValue(code, airport) in basicAirports do
                let visibility, windSpeed = conditions.[code]
                result.[code] <-
                    (airport,
                     { Visibility = visibility
                       WindSpeed = windSpeed
                       Takeoffs = timesAt code takeoffs
                       Landings = timesAt code landings })
            result)
    let airspace =
        byDate (fun file -> { RestrictedZones = restrictedZones; TurbulentZones = loadZonesFromFile (file turbulentZonesFile) })
    weather, flights, airports, airspace

/// Each flight's raw instructions in file order from rows FlightId,Latitude,Longitude,Altitude,AirSpeed,
/// and a warning naming the line of each row that does not parse.
let loadInstructionsFromFile path =
    let parsed =
        Csv.readRows path
        |> Array.map (fun (line, cells) ->
            try
                Ok(int64 cells.[0],
                   { Latitude = float cells.[1]
                     Longitude = float cells.[2]
                     Altitude = float cells.[3]
                     AirSpeed = float cells.[4] })
            with _ ->
                Error(sprintf "%s line %d: not FlightId,Latitude,Longitude,Altitude,AirSpeed" path line))
    let instructions =
        parsed
        |> Array.choose (function Ok row -> Some row | Error _ -> None)
        |> Array.groupBy fst
        |> Array.map (fun (id, rows) -> id, Array.map snd rows)
        |> Map.ofArray
    instructions, parsed |> Array.choose (function Error warning -> Some warning | Ok _ -> None)

/// Writes every entry of every log under a header row.
let saveFlightLogToFile (path: string) (logs: FlightLogEntry list[]) =
    let line (entry: FlightLogEntry) =
        String.Join(",", string entry.FlightId, cell entry.ElapsedTime, cell entry.Latitude, cell entry.Longitude,
                    cell entry.Easting, cell entry.Northing, cell entry.Altitude, cell entry.GroundSpeed,
                    cell entry.FuelConsumed, string entry.Status)
    File.WriteAllLines(path, Seq.append [ "FlightId,ElapsedTime,Latitude,Longitude,Easting,Northing,Altitude,GroundSpeed,FuelConsumed,Status" ] (Seq.concat logs |> Seq.map line))

/// Writes each flight's costs under a header row, with empty cells for a flight that was not simulated.
let saveFlightCostsToFile (path: string) (costs: (int64 * CostModel.Costs option)[]) =
    let line (id: int64, flightCosts: CostModel.Costs option) =
        match flightCosts with
        | Some c -> String.Join(",", string id, cell c.FuelCost, cell c.DelayCost, cell c.TurbulenceCost)
        | None -> sprintf "%d,,," id
    File.WriteAllLines(path, Seq.append [ "FlightId,FuelCost,DelayCost,TurbulenceCost" ] (Array.map line costs))
