/*
 * Decodes binary status replies from EPSON printers and copies the page counters and ink levels
 * they contain into the printer object attached to the message. bdcstEvent picks a parser from the
 * reply's header text. The ST2 parser finds the first CR LF, reads a length byte after it, and
 * walks a run of tables, each laid out as id byte, length byte, then data. getTableStart locates a
 * table by id; the counter table (0x36) and ink table (0x0f) are decoded. The ink table's entries
 * are matched to the printer's supply list or appended to it.
 */
using System;
using System.ServiceModel;
using DravoTia.cloud;
using DravoTia.definition;
using DravoTia.enums;
using DravoTia.logging;
using DravoTia.structs;

namespace DravoTia.printer;

public class EPSONPrinter
{
    /// <summary>
    /// Picks a parser by the reply's header text; any other header string is ignored. The hex dump
    /// goes to the logger on every call, while the console line appears only when debug logging is
    /// enabled in the agent config.
    /// </summary>
    public static void bdcstEvent(MessageEvent? message)
    {
        switch (message.message)
        {
            case "@BDC ST1":
                if (ServiceConfig.agentConfig.logDebug)
                {
                    Console.WriteLine("Received BDC ST1 from printer: " + message.printer.model);
                }

                ServiceConfig.logger.LogDebug("BDC ST1 Data:\r" + Utils.HexDump(message.byteMessage, 16));
                parseEpsonBDCST1(message);
                break;
            case "@BDC ST2":
                if (ServiceConfig.agentConfig.logDebug)
                {
                    Console.WriteLine("Received BDC ST2 from printer: " + message.printer.model);
                }

                ServiceConfig.logger.LogDebug("BDC ST2 Data:\r" + Utils.HexDump(message.byteMessage, 16));
                parseEpsonBDCST2(message);
                break;
        }
    }

    private static void parseEpsonBDCST1(MessageEvent? message)
    {
    }

    /// <summary>
    /// Updates the printer's counters and supplies in place; tmpPrinter and message.printer are the
    /// same object, so writes through either name reach the same printer. Nothing is parsed unless
    /// a CR LF pair is found.
    /// </summary>
    private static void parseEpsonBDCST2(MessageEvent? message)
    {
        var tmpPrinter = message.printer;
        var messageSize = 0;

        // Looks for the first CR LF pair; messageSize becomes the index just past it. The loop
        // stops one byte early so that i + 1 stays inside the array.
        for (var i = 0; i < message.byteMessage.Length - 1; i++)
        {
            if (message.byteMessage[i] != 0x0d || message.byteMessage[i + 1] != 0x0a) continue;
            messageSize = i + 2;
            break;
        }

        if (messageSize > 0)
        {
            // The byte right after CR LF is the length of the table area. getTableStart scans that
            // many bytes from the next position.
            var highCap = message.byteMessage[messageSize];
            messageSize++;
            // A zero byte after the length byte is skipped, so the table scan starts at the first
            // table id.
            if (message.byteMessage[messageSize] == 0) messageSize++;

            // Every table lookup returns the index of the table's id byte, or 0 when that id does
            // not occur in the scanned range.
            var tablestart = 0;
            //Table 0x36
            tablestart = getTableStart(message.byteMessage, highCap, messageSize, 0x36);
            if (tablestart > 0)
            {
                // The byte after the id is the table's data length. Every counter is 4 bytes, so
                // length / 4 is the number of counters present. For example, a length of 16 gives
                // COLBIT 4, and the first four counters below are read.
                var BYTMSK = message.byteMessage[++tablestart];
                int COLBIT = BYTMSK / 4;
                if (COLBIT >= 1)
                {
                    long COLPGC = 0;
                    // Every counter is little-endian: bytes +0 to +3 are least to most
                    // significant. After the += 3, tablestart sits on the counter's last byte, so
                    // the next ++ lands on the first byte of the following counter.
                    ++tablestart;
                    COLPGC += message.byteMessage[tablestart + 3] << 24;
                    COLPGC += message.byteMessage[tablestart + 2] << 16;
                    COLPGC += message.byteMessage[tablestart + 1] << 8;
                    COLPGC += message.byteMessage[tablestart + 0];
                    tablestart += 3;
                }

                if (COLBIT >= 2)
                {
                    long MONPGC = 0;
                    ++tablestart;
                    MONPGC += message.byteMessage[tablestart + 3] << 24;
                    MONPGC += message.byteMessage[tablestart + 2] << 16;
                    MONPGC += message.byteMessage[tablestart + 1] << 8;
                    MONPGC += message.byteMessage[tablestart + 0];
                    tablestart += 3;
                }

                if (COLBIT >= 3)
                {
                    long COLLNT = 0;
                    ++tablestart;
                    COLLNT += message.byteMessage[tablestart + 3] << 24;
                    COLLNT += message.byteMessage[tablestart + 2] << 16;
                    COLLNT += message.byteMessage[tablestart + 1] << 8;
                    COLLNT += message.byteMessage[tablestart + 0];
                    tablestart += 3;
                    // The third counter is stored as the colour count. Setting bdc and the
                    // timestamps marks the counters as freshly read from this reply.
                    message.printer.counter.printerColor = COLLNT;
                    tmpPrinter.counter.counterDate = tmpPrinter.lastCounterUpdate = DateTime.Now;
                    tmpPrinter.bdc = true;
                }

                if (COLBIT >= 4)
                {
                    long MONLNT = 0;
                    ++tablestart;
                    MONLNT += message.byteMessage[tablestart + 3] << 24;
                    MONLNT += message.byteMessage[tablestart + 2] << 16;
                    MONLNT += message.byteMessage[tablestart + 1] << 8;
                    MONLNT += message.byteMessage[tablestart + 0];
                    tablestart += 3;
                    // The fourth counter is stored as the mono count, with the same timestamps and
                    // flag updates.
                    message.printer.counter.printerMono = MONLNT;
                    tmpPrinter.counter.counterDate = tmpPrinter.lastCounterUpdate = DateTime.Now;
                    tmpPrinter.bdc = true;
                }

                if (COLBIT >= 5)
                {
                    long SQFEET = 0;
                    ++tablestart;
                    SQFEET += message.byteMessage[tablestart + 3] << 24;
                    SQFEET += message.byteMessage[tablestart + 2] << 16;
                    SQFEET += message.byteMessage[tablestart + 1] << 8;
                    SQFEET += message.byteMessage[tablestart + 0];
                    tablestart += 3;
                }
            }

            //Table 15
            tablestart = getTableStart(message.byteMessage, highCap, messageSize, 0x0f);
            if (tablestart > 0)
            {
                // The ink table has a total data length followed by a record size. Example:
                // datalen 12 and set_len 3 give 4 cartridge records.
                var datalen = message.byteMessage[++tablestart];
                var set_len = message.byteMessage[++tablestart];
                var num_carts = datalen / set_len;
                // Only 3-byte records are decoded; any other record size leaves the supplies
                // untouched.
                if (set_len == 3)
                {
                    for (var n = 0; n < num_carts; n++)
                    {
                        if (num_carts >= 1)
                        {
                            // Each record holds, in order, a cartridge code (used by
                            // setSupplyDesc), a colour code (mapped by translateColor), and a
                            // level byte.
                            var tonerFull = message.byteMessage[++tablestart];
                            var toner = translateColor(message.byteMessage[++tablestart]);
                            var level = message.byteMessage[++tablestart];
                            
                            // A supply is matched by translated colour. When none matches, a new
                            // one is appended with the next free index, so repeated replies update
                            // the same entries instead of adding duplicates.
                            var supply = tmpPrinter.getSupplyByColor(toner);
                            if (supply == null)
                            {
                                supply = new Supply();
                                supply.tonerIndex = tmpPrinter.getSupplyMaxIndex() + 1;
                                supply.colorIndex = supply.tonerIndex;
                                supply.isColorant = true;
                                supply.tonerColor = toner;
                                supply.tonerColorName = TonerColor.get(toner).ToString();
                                supply.tonerFillingTypeName = "getsUsed";
                                supply.tonerEmptyPattern = ".*" + supply.tonerColorName + ".*";
                                supply.tonerLowPattern = ".*" + supply.tonerColorName + ".*";
                                tmpPrinter.supplies.Add(supply);
                            }
                            
                            // The level byte is stored as it arrives. setSupplyDesc gives these
                            // supplies a maximum of 100, but only for the cartridge codes it
                            // handles.
                            supply.tonerLevel = level;
                            tmpPrinter.lastTonerLevelUpdate = DateTime.Now;
                            
                            setSupplyDesc(supply, tonerFull);
                            
                            tmpPrinter.lastTonerUpdate = DateTime.Now;
                        }
                    }
                }
            }

            //Table 55
            tablestart = getTableStart(message.byteMessage, highCap, messageSize, 0x37);
            // The 0x37 table has the same length-then-record-size layout as the ink table.
            if (tablestart > 0)
            {
                var ndatalen = message.byteMessage[++tablestart];
                var ndlen = message.byteMessage[++tablestart];

                var numofel = ndatalen / ndlen;
            }
        }
    }

    /// <summary>
    /// Maps the printer's colour codes to the codes used by the supply list: 0 to 3 become 1 to 4
    /// (so 2 gives 3), 6 gives 11, 7 gives 12, and any other code gives -1.
    /// </summary>
    private static int translateColor(int color)
    {
        if (color is >= 0 and <= 3) return (color + 1);
        if (color == 6) return (11);
        if (color == 7) return (12);
        return (-1);
    }

    /// <summary>
    /// Fills in type, unit, maximum and description for the cartridge codes 1 and 3 to 7. Any other
    /// code leaves the supply's existing values unchanged.
    /// </summary>
    private static void setSupplyDesc(Supply supply, int cartridge)
    {
        switch (cartridge)
        {
            case 1:
                supply.tonerType = 5;
                supply.tonerTypeName = "ink";
                supply.tonerMaxLevel = 100;
                supply.tonerUnitType = 19;
                supply.tonerDescription = "Black Ink Cartridge";
                break;
            case 3:
                supply.tonerType = 5;
                supply.tonerTypeName = "ink";
                supply.tonerMaxLevel = 100;
                supply.tonerUnitType = 19;
                supply.tonerDescription = "Cyan Ink Cartridge";
                break;
            case 4:
                supply.tonerType = 5;
                supply.tonerTypeName = "ink";
                supply.tonerMaxLevel = 100;
                supply.tonerUnitType = 19;
                supply.tonerDescription = "Magenta Ink Cartridge";
                break;
            case 5:
                supply.tonerType = 5;
                supply.tonerTypeName = "ink";
                supply.tonerMaxLevel = 100;
                supply.tonerUnitType = 19;
                supply.tonerDescription = "Yellow Ink Cartridge";
                break;
            case 6:
                supply.tonerType = 5;
                supply.tonerTypeName = "ink";
                supply.tonerMaxLevel = 100;
                supply.tonerUnitType = 19;
                supply.tonerDescription = "Light Cyan Ink Cartridge";
                break;
            case 7:
                supply.tonerType = 5;
                supply.tonerTypeName = "ink";
                supply.tonerMaxLevel = 100;
                supply.tonerUnitType = 19;
                supply.tonerDescription = "Light Magenta Ink Cartridge";
                break;
        }
    }

    /// <summary>
    /// Scans the tables that start at start, within len bytes, and returns the index of the first
    /// id byte equal to headerId, or 0 if there is none. Because 0 means not found, callers test
    /// for a result greater than 0.
    /// </summary>
    private static int getTableStart(byte[] data, int len, int start, int headerId)
    {
        var ret = 0;
        // The step moves from an id byte past its length byte and its data to the next id byte.
        // Example: with an id at 10 and a length of 2 at 11, the next id is checked at 10 + 1 + 2
        // + 1 = 14.
        for (var i = start; i < (len + start); i++, i += data[i], i++)
            if (data[i] == headerId)
            {
                ret = i;
                break;
            }

        return (ret);
    }
}
