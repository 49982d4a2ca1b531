module FlightQuest.Simulator

open System.Collections.Generic
open FlightQuest.Airport
open FlightQuest.Airspace
open FlightQuest.FlightEntry
open FlightQuest.FlightTypes
open FlightQuest.SimulationParameters

let private distance (e1: float) (n1: float) e2 n2 = sqrt ((e2 - e1) ** 2.0 + (n2 - n1) ** 2.0)

let private inAny zones (easting, northing, altitude) =
    zones |> Array.exists (fun zone -> inZone zone easting northing altitude)

/// Flies one flight from its entry along its route; returns its log and costs.
let private fly parameters (airport: Airport, environment) airspace weather (entry: FlightEntry, costParameters) (route: Instruction[]) =
    let logEntry time (easting, northing, altitude) groundSpeed fuel status =
        { FlightId = entry.Id
          ElapsedTime = time
          Latitude = 0.0
          Longitude = 0.0
          Easting = easting
          Northing = northing
          Altitude = altitude
          GroundSpeed = groundSpeed
          FuelConsumed = fuel
          Status = status }
    let finish log fuel gateArrival turbulence =
        List.rev log, CostModel.flightCost costParameters entry (fuel - entry.ConsumedFuel) gateArrival turbulence
    let rec pass time (easting, northing, altitude as position) fuel waypoint steps turbulence log =
        if distance easting northing airport.Easting airport.Northing <= airport.ArrivalDistance
           && altitude <= airport.ArrivalAltitude then
            let touchdown = time + Arrival.minutes airport.Landing environment time / 60.0
            let gate = touchdown + Arrival.minutes airport.Taxi environment touchdown / 60.0
            let landed = logEntry gate (airport.Easting, airport.Northing, 0.0) 0.0 fuel Landed
            finish (landed :: log) fuel (Some gate) turbulence
        elif waypoint >= route.Length || steps >= parameters.MaxSteps then
            finish log fuel None turbulence
        else
            let target = route.[waypoint]
            let left = distance easting northing target.Easting target.Northing
            if left <= parameters.WaypointRadius then
                pass time position fuel (waypoint + 1) steps turbulence log
            else
                let courseEasting, courseNorthing = (target.Easting - easting) / left, (target.Northing - northing) / left
                let windEasting, windNorthing = Weather.windAt weather altitude |> Option.defaultValue (0.0, 0.0)
                let groundSpeed = max 0.0 (target.AirSpeed + windEasting * courseEasting + windNorthing * courseNorthing)
                let move = min (groundSpeed * parameters.TimeStep) left
                let next =
                    easting + courseEasting * move,
                    northing + courseNorthing * move,
                    altitude + (target.Altitude - altitude) * move / left
                let time = time + parameters.TimeStep
                let fuel = fuel + parameters.FuelBurnPerNauticalMile * target.AirSpeed * parameters.TimeStep
                let turbulence = if inAny airspace.TurbulentZones next then turbulence + parameters.TimeStep else turbulence
                if inAny airspace.RestrictedZones next || fuel > entry.InitialFuel then
                    finish (logEntry time next groundSpeed fuel Crashed :: log) fuel None turbulence
                else
                    pass time next fuel waypoint (steps + 1) turbulence (logEntry time next groundSpeed fuel Flying :: log)
    pass 0.0 (entry.Easting, entry.Northing, entry.Altitude) entry.ConsumedFuel 0 0 0.0 []

/// Simulates each flight of a day along its instructions: (flight id, log, costs), with an empty log
/// and None for a flight without instructions or whose arrival airport is unknown.
let simulateFlights
    parameters
    (airports: Dictionary<string, Airport * Arrival.AirportEnvironment>)
    airspace
    weather
    (flights: (FlightEntry * CostParameters.CostParameters)[])
    (instructions: Map<int64, Instruction[]>)
    =
    flights
    |> Array.map (fun (entry, costParameters) ->
        match instructions.TryFind entry.Id, airports.TryGetValue entry.ArrivalAirport with
        | Some route, (true, airport) ->
            let log, costs = fly parameters airport airspace weather (entry, costParameters) route
            entry.Id, log, Some costs
        | _ -> entry.Id, [], None)
