/*
 * Requests and parses text status reports from KYOCERA printers over PCL, covering toner levels
 * and input trays, and writes them into the shared printer object. The send methods load the model
 * definition if needed and send its command. dispatcherEvent later routes the reply to a parser by
 * the request's type. Each parser splits the reply into records with the definition's row-marker
 * regex, builds a fresh list, and swaps it into the printer under its write lock. When no toner
 * rows parse, supplies come from the model's supplies definition and their states are taken from
 * the printer's status code and display lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DravoTia.cloud;
using DravoTia.definition;
using DravoTia.logging;
using DravoTia.structs;

namespace DravoTia.printer;

public class KYOCERAPrinter
{
    /// <summary>
    /// Routing uses the runtime class name of the wrapped request, so a renamed request class would
    /// no longer reach its parser.
    /// </summary>
    public static void dispatcherEvent(PCLRequest request)
    {
        switch (request.pclRequest.GetType().Name)
        {
            case "SeltezoConfigRequest":
                parseSeltezoConfigRequest(request);
                break;
            case "SeltezoInTrayRequest":
                parseSeltezoInTrayRequest(request);
                break;
        }
    }

    /// <summary>
    /// Returns false when the model definition has no config request or its command is blank. The
    /// definition is looked up only once and cached on the printer.
    /// </summary>
    public static bool sendSeltezoConfigRequest(USBPrinter printer)
    {
        if (printer.definition == null)
        {
            printer.definition = ModelDefinition.getPrinterDefinition(printer);
        }

        if (printer.definition.seltezoConfigRequest == null)
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(printer.definition.seltezoConfigRequest.printerCMD))
        {
            return false;
        }

        // True means only that the command was passed to the PCL sender; the reply arrives later
        // through dispatcherEvent.
        PCLPrinter.sendPCLCommand(printer, printer.definition.seltezoConfigRequest, false, true);
        return true;
    }

    /// <summary>
    /// Rebuilds the toner list from the reply. A blank reply changes nothing.
    /// </summary>
    private static void parseSeltezoConfigRequest(PCLRequest request)
    {
        var tmpPrinter = request.printer;
        var supplies = new List<Supply>();
        if (!string.IsNullOrWhiteSpace(request.responseMessage))
        {
            var rowRegex = new Regex(tmpPrinter.definition.rowMarker);
            // Split gives the text before the first row marker as records[0], so the loop starts
            // at 1.
            var records = rowRegex.Split(request.responseMessage);

            // (?-i) keeps the match case-sensitive. Group 1 is the word just before TONER LEVEL=
            // and group 2 is the rest of the text after it. Example: CYAN TONER LEVEL=45% gives
            // CYAN and 45%.
            var trRegex = new Regex(@"(?-i)(\w+)\s+TONER LEVEL=(.*)$");
            for (var i = 1; i < records.Count(); i++)
            {
                var trMatch = trRegex.Match(records[i]);

                if (trMatch.Success)
                {
                    var col = trMatch.Groups[1].Value.Trim().TrimStart('"').TrimEnd('"').Trim();
                    var toner = trMatch.Groups[2].Value.Trim().TrimStart('"').TrimEnd('"').Trim();

                    var newSupply = new Supply();
                    // The index is the record's position, so records that do not match leave gaps
                    // in the numbering.
                    newSupply.tonerIndex = i;
                    // A waste row becomes a non-colourant supply with colour index 0 and an
                    // unknown maximum.
                    if (col == "WASTE") //waste box
                    {
                        newSupply.tonerFillingTypeName = "getsFilled";
                        newSupply.tonerDescription = "Waste Toner Box";
                        newSupply.tonerMaxLevel = Globals.unknownValue;
                        newSupply.isColorant = false;
                        newSupply.tonerUnitType = 19;
                        newSupply.tonerType = 4;
                        newSupply.colorIndex = 0;
                        // FULL becomes 100 and NOTFULL becomes Globals.ok; anything else is read
                        // as a percentage.
                        if (toner == "FULL")
                        {
                            newSupply.tonerLevel = 100;
                        }
                        else if (toner == "NOTFULL")
                        {
                            newSupply.tonerLevel = Globals.ok;
                        }
                        else
                        {
                            // A numeric value such as 80% becomes 80, and text that is not a
                            // number becomes Globals.unknownValue.
                            toner = toner.Replace("%", "").Trim();
                            newSupply.tonerLevel = int.TryParse(toner, out var level) ? level : Globals.unknownValue;
                        }
                    }
                    else
                    {
                        // For a toner row, EMPTY becomes 0 and 45% becomes 45; the colour name is
                        // the lowercased row word.
                        newSupply.tonerDescription = col.ToLower() + " Toner";
                        newSupply.tonerType = 3;
                        newSupply.tonerMaxLevel = 100;
                        newSupply.isColorant = true;
                        newSupply.tonerUnitType = 19;
                        if (toner == "EMPTY")
                        {
                            newSupply.tonerLevel = 0;
                        }
                        else
                        {
                            toner = toner.Replace("%", "").Trim();
                            newSupply.tonerLevel = int.TryParse(toner, out var level) ? level : Globals.unknownValue;
                        }

                        newSupply.tonerFillingTypeName = "getsUsed";
                        newSupply.tonerColorName = col.ToLower();
                        newSupply.colorIndex = i;
                    }

                    supplies.Add(newSupply);
                }
            }

            // Parsed rows replace the whole supply list at once, so entries the printer no longer
            // reports disappear.
            if (supplies.Count > 0)
            {
                try
                {
                    // The clear and refill happen under the printer's write lock, so the list is
                    // changed only while the lock is held. The finally block releases the lock
                    // even if a step throws.
                    tmpPrinter.printerLock.EnterWriteLock();
                    tmpPrinter.supplies.Clear();
                    foreach (var s in supplies)
                    {
                        tmpPrinter.supplies.Add(s);
                    }

                    tmpPrinter.lastTonerUpdate = DateTime.Now;
                }
                finally
                {
                    tmpPrinter.printerLock.ExitWriteLock();
                }
            }
            else
            {
                //First time populating our list of supplies
                //Let's fill it with the supplies definition for this printer
                //and then begin matching it to the current statuses
                var supDef = SuppliesDefinition.getSuppliesDefinition(tmpPrinter);
                //sort of a manner to avoid doing this unnecessarily
                if (supDef.supplies.Count > tmpPrinter.supplies.Count)
                {
                    // The fallback runs only when parsing found nothing and the definition lists
                    // more supplies than the printer holds. Once the definition's list has been
                    // copied in, the counts are equal and later empty replies skip this block.
                    try
                    {
                        tmpPrinter.printerLock.EnterWriteLock();
                        tmpPrinter.numberOfProcessColors = supDef.numberOfProcessColors;
                        tmpPrinter.numberOfSpotColors = supDef.numberOfSpotColors;
                        tmpPrinter.supplies.Clear();
                        foreach (var s in supDef.supplies)
                        {
                            // The description is prefixed with the model name on each supply taken
                            // from the definition.
                            s.tonerDescription = tmpPrinter.model + " " + s.tonerDescription;
                            tmpPrinter.supplies.Add(s);
                        }

                        tmpPrinter.lastTonerUpdate = DateTime.Now;
                        //now match status to supplies here.
                        foreach (var s in tmpPrinter.supplies)
                        {
                            // The printer's status code is checked as a substring of the supply's
                            // low-code text. A match marks the supply low outright on mono
                            // printers, and only through display matching on colour printers.
                            if (s.tonerLowCode.Contains(tmpPrinter.statusCode.ToString()))
                            {
                                //status is low, figure out if status applies to this supply
                                if (!tmpPrinter.isColorPrinter)
                                {
                                    //monochrome, overall status code matching is sufficient
                                    s.tonerLevel = Globals.tonerLow;
                                }
                                else
                                {
                                    //color, check to see if display matching is sufficient
                                    if (tmpPrinter.statusCode == 10006 && !string.IsNullOrWhiteSpace(s.tonerLowPattern))
                                    {
                                        // On colour printers the supply's low pattern is tried
                                        // against each of the four display lines. Any match marks
                                        // that supply low; supplies whose pattern matches no line
                                        // keep the level from the definition.
                                        var rgx = new Regex(s.tonerLowPattern);
                                        if (!string.IsNullOrWhiteSpace(tmpPrinter.displayLine1) &&
                                            rgx.IsMatch(tmpPrinter.displayLine1))
                                        {
                                            s.tonerLevel = Globals.tonerLow;
                                        }

                                        if (!string.IsNullOrWhiteSpace(tmpPrinter.displayLine2) &&
                                            rgx.IsMatch(tmpPrinter.displayLine2))
                                        {
                                            s.tonerLevel = Globals.tonerLow;
                                        }
                                        
                                        if (!string.IsNullOrWhiteSpace(tmpPrinter.displayLine3) &&
                                            rgx.IsMatch(tmpPrinter.displayLine3))
                                        {
                                            s.tonerLevel = Globals.tonerLow;
                                        }
                                        
                                        if (!string.IsNullOrWhiteSpace(tmpPrinter.displayLine4) &&
                                            rgx.IsMatch(tmpPrinter.displayLine4))
                                        {
                                            s.tonerLevel = Globals.tonerLow;
                                        }
                                    }
                                }
                            }
                            else if (s.tonerEmptyCode.Contains(tmpPrinter.statusCode.ToString()))
                            {
                                //status is empty, figure out if status applies to this supply
                                if (!tmpPrinter.isColorPrinter)
                                {
                                    // The empty case mirrors the low case: on mono printers a
                                    // matching code is enough, and on colour printers the status
                                    // must be 10300 and a display line must match the empty
                                    // pattern.
                                    s.tonerLevel = Globals.tonerEmpty;
                                }
                                else
                                {
                                    if (tmpPrinter.statusCode == 10300 && !string.IsNullOrWhiteSpace(s.tonerEmptyPattern))
                                    {
                                        var rgx = new Regex(s.tonerEmptyPattern);
                                        if (!string.IsNullOrWhiteSpace(tmpPrinter.displayLine1) &&
                                            rgx.IsMatch(tmpPrinter.displayLine1))
                                        {
                                            s.tonerLevel = Globals.tonerEmpty;
                                        }

                                        if (!string.IsNullOrWhiteSpace(tmpPrinter.displayLine2) &&
                                            rgx.IsMatch(tmpPrinter.displayLine2))
                                        {
                                            s.tonerLevel = Globals.tonerEmpty;
                                        }
                                        
                                        if (!string.IsNullOrWhiteSpace(tmpPrinter.displayLine3) &&
                                            rgx.IsMatch(tmpPrinter.displayLine3))
                                        {
                                            s.tonerLevel = Globals.tonerEmpty;
                                        }
                                        
                                        if (!string.IsNullOrWhiteSpace(tmpPrinter.displayLine4) &&
                                            rgx.IsMatch(tmpPrinter.displayLine4))
                                        {
                                            s.tonerLevel = Globals.tonerEmpty;
                                        }
                                    }
                                }
                            }
                            else //supply is not low/empty we are ok
                            {
                                // On mono printers with no matching code, the printer-wide flags
                                // decide; low is tested first, so it wins when both flags are set.
                                // On colour printers the supply is set to ok.
                                if (!tmpPrinter.isColorPrinter)
                                {
                                    if (tmpPrinter.isTonerLow)
                                    {
                                        s.tonerLevel = Globals.tonerLow;
                                    }
                                    else if(tmpPrinter.isTonerEmpty)
                                    {
                                        s.tonerLevel = Globals.tonerEmpty;
                                    }
                                    else
                                    {
                                        s.tonerLevel = Globals.ok;
                                    }
                                }
                                else
                                {
                                    s.tonerLevel = Globals.ok;
                                }
                            }
                            
                            // Turns the level marker into the two flags. Empty sets both flags;
                            // any level other than these three markers leaves the flags as they
                            // were.
                            switch (s.tonerLevel)
                            {
                                case Globals.ok: //ok
                                    s.isTonerLevelEmpty = false;
                                    s.isTonerLevelLow = false;
                                    break;
                                case Globals.tonerLow:
                                    s.isTonerLevelEmpty = false;
                                    s.isTonerLevelLow = true;
                                    break;
                                case Globals.tonerEmpty:
                                    s.isTonerLevelEmpty = true;
                                    s.isTonerLevelLow = true;
                                    break;
                            }
                        }

                        // This timestamp is set only on the fallback path; the parsed-rows path
                        // above sets only lastTonerUpdate.
                        tmpPrinter.lastTonerLevelUpdate = DateTime.Now;
                    }
                    finally
                    {
                        tmpPrinter.printerLock.ExitWriteLock();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same checks as the config request, but with the definition's input-tray command.
    /// </summary>
    public static bool sendSeltezoInTrayRequest(USBPrinter printer)
    {
        if (printer.definition == null)
        {
            printer.definition = ModelDefinition.getPrinterDefinition(printer);
        }

        if (printer.definition.seltezoInTrayRequest == null)
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(printer.definition.seltezoInTrayRequest.printerCMD))
        {
            return false;
        }

        PCLPrinter.sendPCLCommand(printer, printer.definition.seltezoInTrayRequest, false, true);
        return true;
    }

    /// <summary>
    /// Rebuilds the input tray list from the reply. A blank reply, or one with no matching rows,
    /// leaves the existing trays unchanged.
    /// </summary>
    private static void parseSeltezoInTrayRequest(PCLRequest request)
    {
        var tmpPrinter = request.printer;
        var trays = new List<InputTray>();
        if (!string.IsNullOrWhiteSpace(request.responseMessage))
        {
            var rowRegex = new Regex(tmpPrinter.definition.rowMarker);
            var records = rowRegex.Split(request.responseMessage);

            // The pattern needs five whitespace-led words: name, status, type, capacity and level.
            // A row with fewer words is skipped.
            var trRegex = new Regex(@"(?-i)\s+(\w+)\s+(\w+)\s+(\w+)\s+(\w+)\s+(\w+)");
            var cnt = 0;
            for (var i = 1; i < records.Count(); i++)
            {
                var trMatch = trRegex.Match(records[i]);

                if (trMatch.Success)
                {
                    var name = trMatch.Groups[1].Value.Trim().TrimStart('"').TrimEnd('"').Trim();
                    var status = trMatch.Groups[2].Value.Trim().TrimStart('"').TrimEnd('"').Trim();
                    var type = trMatch.Groups[3].Value.Trim().TrimStart('"').TrimEnd('"').Trim();
                    var capacity = trMatch.Groups[4].Value.Trim().TrimStart('"').TrimEnd('"').Trim();
                    var level = trMatch.Groups[5].Value.Trim().TrimStart('"').TrimEnd('"').Trim();
                    // The column header row has the word STATUS in the status column and is
                    // skipped. It does not use a tray number.
                    if (status == "STATUS") //skip first row
                    {
                        continue;
                    }

                    // Trays are numbered from 1 in the order of the rows that are kept.
                    cnt++;
                    var inputTray = new InputTray();
                    inputTray.trayCapacityUnitType = 19;
                    inputTray.trayMaxLevel = 100;
                    inputTray.trayLevel = Globals.unsetValue;
                    inputTray.trayTyp = 2;
                    inputTray.trayIndex = cnt;
                    // Status words map to tray status codes: OK gives 0, OPEN gives 32, and any
                    // other word gives 35.
                    switch (status)
                    {
                        case "OK":
                            inputTray.trayStatus = 0;
                            break;
                        case "OPEN":
                            inputTray.trayStatus = 32;
                            break;
                        default:
                            inputTray.trayStatus = 35;
                            break;
                    }

                    // The level can override the status chosen above: EMPTY forces 35, and
                    // NOTEMPTY forces 0 even when the tray was reported OPEN. UNKNOWN keeps the
                    // status.
                    if (level == "EMPTY")
                    {
                        inputTray.trayLevel = 0;
                        inputTray.trayPercentLevel = 0;
                        inputTray.trayStatus = 35;
                    }
                    else if (level == "NOTEMPTY")
                    {
                        inputTray.trayLevel = Globals.ok;
                        inputTray.trayPercentLevel = Globals.ok;
                        inputTray.trayStatus = 0;
                    }
                    else if (level == "UNKNOWN")
                    {
                        inputTray.trayLevel = Globals.unknownValue;
                        inputTray.trayPercentLevel = Globals.unknownValue;
                    }
                    else
                    {
                        // Any other level is read as a number. If it is not numeric,
                        // Convert.ToInt32 throws, and the method exits before the tray list is
                        // replaced.
                        level = level.Replace("%", "").Trim();
                        inputTray.trayLevel = Convert.ToInt32(level);
                        inputTray.trayPercentLevel = Convert.ToInt32(level);
                    }

                    inputTray.trayDesc = inputTray.trayName = name;
                    trays.Add(inputTray);
                }
            }

            // The new trays replace the old list under the write lock, which the finally block
            // releases.
            if (trays.Count > 0)
            {
                try
                {
                    tmpPrinter.printerLock.EnterWriteLock();
                    tmpPrinter.inputTrays.Clear();
                    foreach (var t in trays)
                    {
                        tmpPrinter.inputTrays.Add(t);
                    }

                    tmpPrinter.lastInputTrayLevelUpdate = DateTime.Now;
                }
                finally
                {
                    tmpPrinter.printerLock.ExitWriteLock();
                }
            }
        }
    }
}
