/// Unit helpers: Lambert distances in nautical miles, altitudes in feet, speeds in knots,
/// fuel in pounds, times in hours from the day's start of simulation.
module FlightQuest.Units

/// Brings an angle in degrees into [-180, 180).
let boundAngle (angle: float) =
    let turned = (angle + 180.0) % 360.0
    (if turned < 0.0 then turned + 360.0 else turned) - 180.0
