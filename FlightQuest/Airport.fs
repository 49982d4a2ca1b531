module FlightQuest.Airport

open FlightQuest.Arrival

/// An airport's position, its arrival zone (distance in nautical miles, altitude in feet)
/// and the models of its landing and taxi minutes.
type Airport =
    { Easting: float
      Northing: float
      ArrivalDistance: float
      ArrivalAltitude: float
      Landing: ArrivalModel
      Taxi: ArrivalModel }
