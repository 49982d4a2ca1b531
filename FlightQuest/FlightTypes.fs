module FlightQuest.FlightTypes

/// A waypoint of a routes file, in degrees.
type RawInstruction =
    { Latitude: float
      Longitude: float
      Altitude: float
      AirSpeed: float }

/// A waypoint in Lambert coordinates.
type Instruction =
    { Easting: float
      Northing: float
      Altitude: float
      AirSpeed: float }

type FlightStatus =
    | Flying
    | Landed
    | Crashed

/// A flight's state after a step; latitude and longitude are filled in after the simulation.
type FlightLogEntry =
    { FlightId: int64
      ElapsedTime: float
      mutable Latitude: float
      mutable Longitude: float
      Easting: float
      Northing: float
      Altitude: float
      GroundSpeed: float
      FuelConsumed: float
      Status: FlightStatus }
