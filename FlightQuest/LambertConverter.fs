/// The spherical Lambert conformal conic projection with one standard parallel.
module FlightQuest.LambertConverter

open System

/// Angles in degrees, EarthRadius in nautical miles.
type LambertProjection =
    { StandardParallel: float
      ReferenceLatitude: float
      ReferenceLongitude: float
      EarthRadius: float }

let private radians degrees = degrees * Math.PI / 180.0

let private degrees radians = radians * 180.0 / Math.PI

/// ρ for a latitude, given n and F.
let private rho projection n f latitude =
    projection.EarthRadius * f / (tan (Math.PI / 4.0 + radians latitude / 2.0)) ** n

/// n, F and ρ0 of the projection.
let private constants projection =
    let phi1 = radians projection.StandardParallel
    let n = sin phi1
    let f = cos phi1 * (tan (Math.PI / 4.0 + phi1 / 2.0)) ** n / n
    n, f, rho projection n f projection.ReferenceLatitude

/// (easting, northing) of a latitude and longitude.
let toLambert projection latitude longitude =
    let n, f, rho0 = constants projection
    let r = rho projection n f latitude
    let theta = n * radians (longitude - projection.ReferenceLongitude)
    r * sin theta, rho0 - r * cos theta

/// (latitude, longitude) of an easting and northing.
let fromLambert projection easting northing =
    let n, f, rho0 = constants projection
    let sign = float (Math.Sign n)
    let y = rho0 - northing
    let r = sign * sqrt (easting * easting + y * y)
    let theta = atan2 (sign * easting) (sign * y)
    let latitude = 2.0 * atan ((projection.EarthRadius * f / r) ** (1.0 / n)) - Math.PI / 2.0
    degrees latitude, projection.ReferenceLongitude + degrees (theta / n)
