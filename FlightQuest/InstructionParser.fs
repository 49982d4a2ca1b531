module FlightQuest.InstructionParser

open FlightQuest.FlightTypes

/// Projects each flight's raw instructions into Lambert coordinates.
let ConvertRawInstructions projection (raw: Map<int64, RawInstruction[]>) =
    raw
    |> Map.map (fun _ instructions ->
        instructions
        |> Array.map (fun instruction ->
            let easting, northing = LambertConverter.toLambert projection instruction.Latitude instruction.Longitude
            ({ Easting = easting
               Northing = northing
               Altitude = instruction.Altitude
               AirSpeed = instruction.AirSpeed }: Instruction)))
