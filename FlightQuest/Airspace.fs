module FlightQuest.Airspace

/// A polygon of (easting, northing) vertices between two altitudes in feet.
type Zone =
    { LowerAltitude: float
      UpperAltitude: float
      Vertices: (float * float)[] }

/// A day's airspace: restricted zones crash the flights that enter them; time in turbulent zones costs.
type Airspace =
    { RestrictedZones: Zone[]
      TurbulentZones: Zone[] }

/// Whether a position lies in a zone: inside the polygon by the even-odd rule and between its altitudes.
let inZone zone easting northing altitude =
    let vertices = zone.Vertices
    let crossings =
        vertices
        |> Array.mapi (fun index (e1, n1) ->
            let e2, n2 = vertices.[(index + 1) % vertices.Length]
            (n1 > northing) <> (n2 > northing) && easting < e1 + (northing - n1) * (e2 - e1) / (n2 - n1))
        |> Array.filter id
        |> Array.length
    altitude >= zone.LowerAltitude && altitude <= zone.UpperAltitude && crossings % 2 = 1
