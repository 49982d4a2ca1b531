module FlightQuest.FlightEntry

/// A flight as it enters the simulation at time 0.
type FlightEntry =
    { Id: int64
      Easting: float
      Northing: float
      Altitude: float
      ArrivalAirport: string
      Passengers: int
      InitialFuel: float
      ConsumedFuel: float
      ScheduledGateArrivalTime: float }
