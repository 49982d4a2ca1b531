/// Reading of the CSV data files.
module FlightQuest.ParseUtilities

open System.IO

module Csv =
    /// The characters that split the cells of a row.
    let CellSeparators = [| ',' |]

    /// The rows of a CSV file after its header, as (line number, trimmed cells); blank lines are skipped.
    let readRows (path: string) =
        File.ReadAllLines path
        |> Array.mapi (fun index line -> index + 1, line)
        |> Array.skip 1
        |> Array.filter (fun (_, line) -> line.Trim() <> "")
        |> Array.map (fun (number, line) -> number, line.Split CellSeparators |> Array.map (fun cell -> cell.Trim()))
