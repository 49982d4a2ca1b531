module FlightQuest.CostModel

open FlightQuest.CostParameters
open FlightQuest.FlightEntry

/// A flight's costs in dollars.
type Costs =
    { FuelCost: float
      DelayCost: float
      TurbulenceCost: float }

/// The costs of a flight that burned fuelBurned pounds, reached its gate at gateArrival
/// (None when it did not arrive) and spent turbulenceHours in turbulent zones.
let flightCost (parameters: CostParameters) (entry: FlightEntry) fuelBurned gateArrival turbulenceHours =
    { FuelCost = fuelBurned * parameters.FuelCost
      DelayCost =
        match gateArrival with
        | Some time ->
            max 0.0 (time - entry.ScheduledGateArrivalTime)
            * (parameters.HourlyDelayCost + float entry.Passengers * parameters.PassengerDelayCost)
        | None -> parameters.NonArrivalPenalty
      TurbulenceCost = turbulenceHours * parameters.TurbulenceCost }

/// The sum of a flight's three costs.
let totalCost (costs: Costs) = costs.FuelCost + costs.DelayCost + costs.TurbulenceCost
