/*
 * Runs the printer parsing and lookup rules directly on answers written into each test, with no
 * service around them. Most tests only need TestSetup.Init. The two that open a device call
 * StandIn.Init, write an answer file named after the serial in the device path, and close the
 * printer in finally. The tests cover definition patterns, OID counter formulas, an answer that
 * needs more than one read, the formula calculator, the supplies fallbacks, the KYOCERAPrinter and
 * EPSONPrinter event parsers and the spooler queue state.
 */
using System.IO;
using System.Linq;
using System.Text;
using DravoTia.calculator;
using DravoTia.definition;
using DravoTia.printer;
using DravoTia.server;
using DravoTia.structs;
using Xunit;

namespace DravoTia.Tests
{
    /// <summary>The rules the printer jobs rest on, run on answers made for them.</summary>
    public class PrinterRulesTests
    {
        /// <summary>
        /// Splits an answer on CRLF exactly as given and keeps empty rows, so the patterns see the
        /// rows as they arrive; an LF on its own would stay inside a row.
        /// </summary>
        private static string[] Rows(string answer) => answer.Split(new[] { "\r\n" }, System.StringSplitOptions.None);

        [Fact]
        public void DefinitionPatternsReadTheAnswerRowsAndCleanNames()
        {
            TestSetup.Init();
            // With only the manufacturer set, getPrinterDefinition chooses a definition file and
            // records its name in detectedDefinitionFile, which the next line checks.
            var printer = new USBPrinter { manufacturer = "Kyocera" };
            ModelDefinition definition = ModelDefinition.getPrinterDefinition(printer);
            Assert.Equal("KYOCERA/generic", printer.detectedDefinitionFile);

            // Every status pattern runs over the same rows: the CODE row becomes statusCode, and
            // the DISPLAY row loses its quotes on the way into displayLine1.
            foreach (RequestPattern pattern in definition.statusRequest.patterns)
                pattern.handlePattern(printer, Rows("@PJL INFO STATUS\r\nCODE=40038\r\nDISPLAY=\"Toner low\"\r\nONLINE=TRUE"), definition.statusRequest, null);
            Assert.Equal(40038, printer.statusCode);
            Assert.Equal("Toner low", printer.displayLine1);

            // only rows after the request's own echo count; resultRow 1 takes the first of them
            definition.idRequest.patterns[0].handlePattern(printer, Rows("\"FS-1000\"\r\n@PJL INFO ID\r\n\"KYOCERA ECOSYS M5526cdn KX\"\r\n\"other\""), definition.idRequest, null);
            // The row taken is the one after the echo, not the FS-1000 row before it. The leading
            // manufacturer word and the trailing KX are cut from it, leaving ECOSYS M5526cdn.
            Assert.Equal("ECOSYS M5526cdn", printer.model);
            // ManufacturerCleanup maps variant manufacturer spellings, such as a long company name
            // or an old one, to the short names asserted.
            Assert.Equal("Kyocera", ManufacturerCleanup.loadDefinition().clean("KYOCERA Document Solutions"));
            Assert.Equal("HP", ManufacturerCleanup.loadDefinition().clean("Hewlett-Packard"));
        }

        [Fact]
        public void FirstOpenAsksUstatusAndObjectRequestsAskOidsOverPjl()
        {
            StandIn.Init();
            // Each block in the answer file is a line starting with "> " for the command sent,
            // then the answer rows, then an empty line. The INFO OID * block answers STATUS=-1.
            File.WriteAllText(StandIn.Dir + "/GEN0001.txt",
                "> @PJL INFO OID \".1.3.6.1.2.1.43.10.2.1.4.1.1\"\n@PJL INFO OID \".1.3.6.1.2.1.43.10.2.1.4.1.1\"\nSTATUS=0\nTYPE=2\nVALUE=5000\n\n" +
                "> @PJL INFO OID \".1.3.6.1.4.1.1347.42.2.1.1.1.7.1.1\"\n@PJL INFO OID \".1.3.6.1.4.1.1347.42.2.1.1.1.7.1.1\"\nSTATUS=0\nTYPE=2\nVALUE=1200\n\n" +
                "> @PJL INFO OID \".1.3.6.1.2.1.43.5.1.1.17.1\"\n@PJL INFO OID \".1.3.6.1.2.1.43.5.1.1.17.1\"\nSTATUS=0\nTYPE=4\nVALUE=4C 58 31 32 33\n\n" +
                "> @PJL USTATUS DEVICE = ON\n@PJL USTATUS DEVICE\nCODE=10023\nDISPLAY=\"Printing\"\n\n" +
                "> @PJL INFO OID *\n@PJL INFO OID *\nSTATUS=-1\n\n");
            // The device path carries GEN0001 between # signs, the same name as the answer file
            // just written.
            var printer = new USBPrinter { printerName = "Generic", devicePath = @"\\?\USB#VID_0000&PID_0000#GEN0001#{28d78fad-5a12-11d1-ae5b-0000f803a8c2}" };
            printer.definition = ModelDefinition.getPrinterDefinition(printer);
            // The mono OID is a formula, first OID minus second. The answer file lists both OIDs
            // with 1 in the ? place, so mono reads 5000 - 1200 = 3800, while the colour OID alone
            // gives 1200.
            printer.oidDefinition = new ModelDefinitionOid
            {
                oidPrinterMono = ".1.3.6.1.2.1.43.10.2.1.4.?.1 - .1.3.6.1.4.1.1347.42.2.1.1.1.7.?.1",
                oidPrinterColor = ".1.3.6.1.4.1.1347.42.2.1.1.1.7.?.1"
            };
            try
            {
                // getCounter returns true here, where every OID has an answer. The first OID's raw
                // value, 5000, also lands in lifeCount.
                Assert.True(printer.definition.objectRequest.getCounter(printer));
                Assert.Equal(3800, printer.counter.printerMono);
                Assert.Equal(1200, printer.counter.printerColor);
                Assert.Equal(5000, printer.counter.lifeCount);
                // getSerial asks the serial OID, whose TYPE=4 answer is a row of hex bytes; the
                // text expected from it is LX123.
                printer.definition.objectRequest.getSerial(printer);
                Assert.Equal("LX123", printer.serialNo);
                // the first open switched on the printer's status messages
                Assert.Equal(10023, printer.statusCode);

                // an OID the printer does not know: the counters fall back to the PJL page count
                printer.oidDefinition.oidPrinterMono = ".1.3.6.1.4.1.9999.1";
                // No block names this OID, and the expected outcome is a failure, so getCounter
                // returns false instead of a count.
                Assert.False(printer.definition.objectRequest.getCounter(printer));
            }
            finally
            {
                // Runs in finally, so the printer's reader stops and its handle is freed even
                // after a failed assertion.
                PCLPrinter.closePrinter(printer);
            }
        }

        [Fact]
        public void ABlockThatTakesTwoReadsIsParsedWhole()
        {
            StandIn.Init();
            // a status block, then the page count, whose long answer the reader gets in two reads
            File.WriteAllText(StandIn.Dir + "/GEN0002.txt", "> @PJL INFO PAGECOUNT\n@PJL USTATUS DEVICE\nCODE=10001\\x0C@PJL INFO PAGECOUNT\n" +
                string.Concat(Enumerable.Repeat("NOTE=" + new string('.', 95) + "\n", 400)) + "PAGECOUNT=777\n\n");
            var printer = new USBPrinter { printerName = "Generic", devicePath = @"\\?\USB#VID_0000&PID_0000#GEN0002#{28d78fad-5a12-11d1-ae5b-0000f803a8c2}" };
            printer.definition = ModelDefinition.getPrinterDefinition(printer);
            try
            {
                // The page count sits after the status block and all the NOTE rows, so a parse of
                // only the first read would not find it.
                PCLPrinter.sendPCLCommand(printer, printer.definition.pagecountRequest, true, true);
                // The page count answer is stored as printerMono.
                Assert.Equal(777, printer.counter.printerMono);
            }
            finally
            {
                PCLPrinter.closePrinter(printer);
            }
        }

        [Fact]
        public void FormulaArgumentsSeparatedByCommasGoToTheFunction()
        {
            var calc = new Calculator();
            calc.addFunction("max", new MaxFunction());
            // The comma splits max's two arguments, validNrOfArguments accepts the count 2, and
            // calculate gets {2, 3}: 3 + 1 = 4.
            calc.parse("max(2, 3) + 1");
            Assert.Equal(4, calc.calculateDbl());
        }

        private class MaxFunction : Function
        {
            /// <summary>
            /// Accepts exactly two arguments; the calculator is told that any other count is
            /// invalid.
            /// </summary>
            public bool validNrOfArguments(int count) => count == 2;
            public double calculate(double[] values) => System.Math.Max(values[0], values[1]);
        }

        [Fact]
        public void SuppliesDefinitionFallbackFollowsStatusCodeAndDisplay()
        {
            TestSetup.Init();
            // No supplies answer is given, so the supplies come from the definition fallback,
            // driven by statusCode.
            var mono = new USBPrinter { manufacturer = "EPSON", model = "ET-1", statusCode = 10006 };
            PCLPrinter.getSuppliesLevel(mono);
            // Single() proves this mono printer gets exactly one supply, named from the model plus
            // Black Toner.
            Assert.Equal("ET-1 Black Toner", mono.supplies.Single().tonerDescription);
            Assert.Equal(Globals.tonerLow, mono.supplies[0].tonerLevel);
            Assert.True(mono.supplies[0].isTonerLevelLow);

            // A colour printer gets the colour supplies file. Because displayLine1 names cyan,
            // only the second of the four entries is tonerLow and the others are ok.
            var color = new USBPrinter { manufacturer = "EPSON", isColorPrinter = true, statusCode = 10006, displayLine1 = "Cyan toner low" };
            PCLPrinter.getSuppliesLevel(color);
            Assert.Equal("color", color.detectedSuppliesFile);
            Assert.Equal(new[] { Globals.ok, Globals.tonerLow, Globals.ok, Globals.ok }, color.supplies.Select(s => s.tonerLevel));
        }

        [Fact]
        public void SuppliesDefinitionComesFromTheConfiguredSuppliesFile()
        {
            TestSetup.Init();
            // a mono printer set to the colour supplies file, its device definition file another one
            var printer = new USBPrinter { manufacturer = "EPSON", deviceDefinitionFile = "EPSON/generic", deviceSuppliesFile = "color" };
            PCLPrinter.getSuppliesLevel(printer);
            Assert.Equal("color", printer.detectedSuppliesFile);
            Assert.Equal(4, printer.supplies.Count);
        }

        [Fact]
        public void KyoceraSeltezoAnswersGiveTonerAndInputTrays()
        {
            TestSetup.Init();
            var printer = new USBPrinter { manufacturer = "Kyocera" };
            printer.definition = ModelDefinition.getPrinterDefinition(printer);

            // Each LEVEL row becomes one supply, in answer order, with its colour taken from the
            // first word: 40% becomes 40, EMPTY becomes 0 and FULL becomes 100.
            KYOCERAPrinter.dispatcherEvent(new PCLRequest(printer, printer.definition.seltezoConfigRequest)
            { responseMessage = "@PJL INFO TONER\r\nCYAN TONER LEVEL=40%\r\nBLACK TONER LEVEL=EMPTY\r\nWASTE TONER LEVEL=FULL\r\n" });
            Assert.Equal(new[] { 40, 0, 100 }, printer.supplies.Select(s => s.tonerLevel));
            Assert.Equal("cyan", printer.supplies[0].tonerColorName);
            // The WASTE row gets a description of its own, Waste Toner Box.
            Assert.Equal("Waste Toner Box", printer.supplies[2].tonerDescription);
            // a level the printer cannot tell, as its tray report has it too
            KYOCERAPrinter.dispatcherEvent(new PCLRequest(printer, printer.definition.seltezoConfigRequest)
            { responseMessage = "@PJL INFO TONER\r\nBLACK TONER LEVEL=UNKNOWN\r\nWASTE TONER LEVEL=UNKNOWN\r\n" });
            // The second answer replaces the supply list rather than adding to it: two entries,
            // both unknownValue.
            Assert.Equal(new[] { Globals.unknownValue, Globals.unknownValue }, printer.supplies.Select(s => s.tonerLevel));

            // Going by the same request type, the tray answer fills inputTrays and the column
            // header row yields no tray. LEVEL gives 30 for 30%, Globals.ok for NOTEMPTY and
            // unknownValue for UNKNOWN; STATUS maps OPEN, OK and JAM to 32, 0 and 35.
            KYOCERAPrinter.dispatcherEvent(new PCLRequest(printer, printer.definition.seltezoInTrayRequest)
            { responseMessage = "@PJL INFO INTRAY\r\n  NAME STATUS TYPE CAPACITY LEVEL\r\n  CASSETTE1 OPEN PLAIN 500 30%\r\n  CASSETTE2 OK PLAIN 500 NOTEMPTY\r\n  MPTRAY JAM PLAIN 100 UNKNOWN\r\n" });
            Assert.Equal(new[] { "CASSETTE1", "CASSETTE2", "MPTRAY" }, printer.inputTrays.Select(t => t.trayName));
            Assert.Equal(new[] { 30, Globals.ok, Globals.unknownValue }, printer.inputTrays.Select(t => t.trayLevel));
            Assert.Equal(new[] { 32, 0, 35 }, printer.inputTrays.Select(t => t.trayStatus));
        }

        [Fact]
        public void EpsonSt2BlockGivesCountersAndInks()
        {
            TestSetup.Init();
            var printer = new USBPrinter { manufacturer = "EPSON" };
            // The @BDC ST2 header followed by the binary status block, built as bytes so no text
            // encoding changes them.
            byte[] block = Encoding.ASCII.GetBytes("@BDC ST2\r\n").Concat(new byte[] {
                0x24, 0x00, 0x01, 0x01, 0x04, 0x0f, 0x0d, 0x03, 0x01, 0x00, 0x4b, 0x03, 0x01, 0x32, 0x04, 0x02, 0x14, 0x05, 0x03, 0x05,
                0x36, 0x10, 0x78, 0, 0, 0, 0x54, 0x01, 0, 0, 0xd2, 0x04, 0, 0, 0x2e, 0x16, 0, 0 }).ToArray();

            // The same block arrives twice. The counters come out as asserted and there are still
            // exactly four supplies, so a repeated block overwrites rather than adds.
            EPSONPrinter.bdcstEvent(new MessageEvent(printer, "@BDC ST2", block));
            EPSONPrinter.bdcstEvent(new MessageEvent(printer, "@BDC ST2", block));
            Assert.Equal(5678, printer.counter.printerMono);
            Assert.Equal(1234, printer.counter.printerColor);
            Assert.Equal(new[] { "black", "cyan", "magenta", "yellow" }, printer.supplies.Select(s => s.tonerColorName));
            Assert.Equal(new[] { 75, 50, 20, 5 }, printer.supplies.Select(s => s.tonerLevel));
            Assert.Equal("Magenta Ink Cartridge", printer.supplies[2].tonerDescription);
        }

        [Fact]
        public void LocationAndQueueStateComeFromTheSpooler()
        {
            StandIn.Init();
            // enumPCLPrinters reads the installed printers. The one named StandIn.Kyocera was
            // installed by StandIn.Init with the location and comment asserted below.
            PrinterInfo info = PCLPrinter.enumPCLPrinters().list.First(p => p.printerName == StandIn.Kyocera);
            var printer = new USBPrinter(info);
            // PrinterSetup writes a queue status value and one job with status 0x10, which
            // PrintSystemJobInfo reads as printing. The queue value is expected to raise toner low
            // and paper jam and no other flag.
            StandIn.Setup("status", StandIn.Kyocera, "0x20008");
            StandIn.Setup("job", StandIn.Kyocera, "1", "0x10");
            try
            {
                // getLocation fills location from the spooler entry. getQueueStatusData then fills
                // the status flags, isPrinting from the job, and the comment.
                PCLPrinter.getLocation(printer);
                Assert.Equal("Raum 1.01", printer.location);
                PCLPrinter.getQueueStatusData(printer);
                Assert.True(printer.isTonerLow && printer.isPaperJam && printer.isPrinting);
                Assert.False(printer.isTonerEmpty || printer.isOutOfPaper);
                Assert.Equal("Buchhaltung", printer.comment);
            }
            finally
            {
                // Both values go back to 0, so later tests see the queue with no flags and no
                // printing job.
                StandIn.Setup("status", StandIn.Kyocera, "0");
                StandIn.Setup("job", StandIn.Kyocera, "1", "0");
            }
        }
    }
}
