module FlightQuest.CostParameters

/// Dollars a pound of fuel, an hour late, a passenger an hour late, for not arriving,
/// and an hour in turbulent zones.
type CostParameters =
    { FuelCost: float
      HourlyDelayCost: float
      PassengerDelayCost: float
      NonArrivalPenalty: float
      TurbulenceCost: float }
