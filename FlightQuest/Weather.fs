module FlightQuest.Weather

/// A day's winds as (Altitude in feet, WindEasting, WindNorthing in knots) rows.
type WeatherState = { Winds: (float * float * float)[] }

/// The (easting, northing) wind of the row nearest in altitude; None without rows.
let windAt weather (altitude: float) =
    if Array.isEmpty weather.Winds then
        None
    else
        let _, easting, northing = weather.Winds |> Array.minBy (fun (rowAltitude, _, _) -> abs (rowAltitude - altitude))
        Some(easting, northing)
