module FlightQuest.Arrival

/// Minutes = Intercept + Visibility·visibility + WindSpeed·wind speed + Takeoffs·takeoffs + Landings·landings.
type ArrivalModel =
    { Intercept: float
      Visibility: float
      WindSpeed: float
      Takeoffs: float
      Landings: float }

/// The day's visibility and wind speed at an airport, and the times of its actual takeoffs and landings.
type AirportEnvironment =
    { Visibility: float
      WindSpeed: float
      Takeoffs: float[]
      Landings: float[] }

/// The model's minutes at a time, counting the takeoffs and landings in the hour up to it; never below 0.
let minutes (model: ArrivalModel) (environment: AirportEnvironment) time =
    let inLastHour times =
        times |> Array.filter (fun t -> t > time - 1.0 && t <= time) |> Array.length |> float
    max 0.0 (model.Intercept + model.Visibility * environment.Visibility + model.WindSpeed * environment.WindSpeed
             + model.Takeoffs * inLastHour environment.Takeoffs + model.Landings * inLastHour environment.Landings)
