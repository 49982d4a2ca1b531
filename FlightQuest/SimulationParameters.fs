module FlightQuest.SimulationParameters

/// TimeStep in hours; MaxSteps bounds the steps of a flight; WaypointRadius in nautical miles;
/// fuel burned in pounds per nautical mile of air speed; RecordFlightLog asks for logs and costs files.
type SimulationParameters =
    { TimeStep: float
      MaxSteps: int
      WaypointRadius: float
      FuelBurnPerNauticalMile: float
      RecordFlightLog: bool }
