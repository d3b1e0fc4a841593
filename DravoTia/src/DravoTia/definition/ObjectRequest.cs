using System;
using System.Linq;
using System.Xml.Serialization;
using DravoTia.calculator;
using DravoTia.enums;
using DravoTia.printer;

namespace DravoTia.definition
{
    [XmlRoot(Namespace = "", ElementName = "objectRequest")]
#pragma warning disable CS1591
    [Serializable]
    public class ObjectRequest : BaseRequest
    {
        /// <summary>
        /// Reads the device serial number into printer.serialNo. It returns false only when the
        /// model has no command template, does not support object requests, or the default OID set
        /// cannot be loaded. Once the request has been sent it returns true whether or not the
        /// printer answered, so the return value alone does not show whether a serial was read.
        /// </summary>
        public bool getSerial(USBPrinter printer)
        {
            // This guard is shared by every public method. An empty or whitespace printerCMD
            // leaves no template into which the {oid} placeholder can be filled, and supportsOID
            // false marks models that are never asked.
            if (string.IsNullOrWhiteSpace(printer.definition.objectRequest.printerCMD) || !printer.definition.supportsOID)
            {
                return false;
            }
            // Both OID sets are cached on the printer and loaded only when still null. Whichever
            // get method runs first pays the loading cost and the others reuse the cached sets.
            // Only the default set is checked afterwards, because the serial OID is taken from it.
            if (printer.oidDefinition == null)
            {
                printer.oidDefinition = ModelDefinitionOid.getPrinterDefinition(printer);
            }

            if (printer.oidDefault == null)
            {
                // The defaults file is found by appending its name to ServiceConfig.oidDataPath.
                // If loading yields null, the check below returns false and the field stays null,
                // so the next call of any get method tries to load it again.
                printer.oidDefault = DefaultDefinitionOid.loadCr(ServiceConfig.oidDataPath + "/defaults.scmf");
            }

            if (printer.oidDefault == null)
            {
                return false;
            }

            ObjectRequestResult result = null;

            // Index 0 is passed because this is a single value and not a table row. sendRequest
            // uses the index only to replace a '*' in the OID. Globals.unsetValue is the fallback
            // that handleResult puts into the value when the reply is empty or a pattern does not
            // match.
            result = sendRequest(printer, printer.oidDefault.oidPrtDeviceSerialNo, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    // Writes to shared printer fields are wrapped in the printer's write lock with
                    // the release in finally, so an exception from getString or Trim still frees
                    // the lock.
                    printer.printerLock.EnterWriteLock();
                    // The serial is trimmed. An empty result leaves any earlier printer.serialNo
                    // in place instead of blanking it.
                    string serialNo = result.getString().Trim();
                    if (!string.IsNullOrEmpty(serialNo))
                    {
                        printer.serialNo = serialNo;
                    }
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            return true;
        }

        /// <summary>
        /// Fills five device-wide values from the default OID set: technology type, counter unit,
        /// number of process colours, number of spot colours and power-on count. Each value is
        /// requested and stored on its own, so an OID that gets no answer leaves only its own field
        /// unchanged. Unlike getCounter and the scans, a status of -1 never stops this method, and
        /// it returns true once the OID sets are in place.
        /// </summary>
        public bool getInfoData(USBPrinter printer)
        {
            if (string.IsNullOrWhiteSpace(printer.definition.objectRequest.printerCMD) || !printer.definition.supportsOID)
            {
                return false;
            }
            if (printer.oidDefinition == null)
            {
                printer.oidDefinition = ModelDefinitionOid.getPrinterDefinition(printer);
            }

            if (printer.oidDefault == null)
            {
                printer.oidDefault = DefaultDefinitionOid.loadCr(ServiceConfig.oidDataPath + "/defaults.scmf");
            }

            if (printer.oidDefault == null)
            {
                return false;
            }

            ObjectRequestResult result = null;

            // Only status 0 writes a field. Any other status keeps the value from an earlier poll,
            // so a device that briefly fails to answer does not wipe previously read data.
            result = sendRequest(printer, printer.oidDefault.oidPrtTechnologie, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.technologieType = result.getInt();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            // The lock is taken and released separately for each field, so a reader that takes the
            // lock between two of these writes sees some values from this poll and others from the
            // last one.
            result = sendRequest(printer, printer.oidDefault.oidPrtCounterUnit, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.counterUnitType = result.getInt();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            result = sendRequest(printer, printer.oidDefault.oidPrtNoProcessColors, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.numberOfProcessColors = result.getInt();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            result = sendRequest(printer, printer.oidDefault.oidPrtNoSpotColors, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.numberOfSpotColors = result.getInt();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            result = sendRequest(printer, printer.oidDefault.oidPrtPowerCount, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    // The power-on count is read with getLong, as every counter in getCounter is,
                    // while the other four values above use getInt.
                    printer.powerOnCount = result.getLong();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            return true;
        }

        /// <summary>
        /// Reads page, copier, fax and scanner counters into printer.counter. Unlike the other
        /// methods it requires the model-specific OID set, because every counter except lifeCount
        /// is read from that set, while lifeCount comes from the default set. Only the first
        /// request decides whether the device counts as reachable: status -1 there returns false,
        /// and later failures just leave their counter unchanged.
        /// </summary>
        public bool getCounter(USBPrinter printer)
        {
            if (string.IsNullOrWhiteSpace(printer.definition.objectRequest.printerCMD) || !printer.definition.supportsOID)
            {
                return false;
            }
            if (printer.oidDefinition == null)
            {
                printer.oidDefinition = ModelDefinitionOid.getPrinterDefinition(printer);
            }

            if (printer.oidDefault == null)
            {
                printer.oidDefault = DefaultDefinitionOid.loadCr(ServiceConfig.oidDataPath + "/defaults.scmf");
            }

            // This test is on oidDefinition and not oidDefault, because all the counters below
            // except lifeCount use the model set.
            if (printer.oidDefinition == null)
            {
                return false;
            }

            ObjectRequestResult result = null;

            // printerMono doubles as the reachability probe. An empty OID also makes sendRequest
            // return status -1 without contacting the printer, so a model definition that leaves
            // printerMono blank makes this method return false before any other counter is read.
            result = sendRequest(printer, printer.oidDefinition.oidPrinterMono, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.counter.printerMono = result.getLong();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }
            // Only -1 aborts. A reply whose patterns set some other non-zero status falls through,
            // and the remaining counters are still requested.
            if (result.status == -1)
            {
                return false;
            }

            // lifeCount is the one counter taken from the default OID set. Like every other
            // counter, it is stored only when its own request reports status 0.
            result = sendRequest(printer, printer.oidDefault.oidPrtLifeCount, Globals.unsetValue, 0);
            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.counter.lifeCount = result.getLong();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            // A model definition may leave any of these counter OIDs empty. sendRequest then
            // returns status -1 without sending anything, and the counter keeps its previous
            // value. The method makes sixteen sendRequest calls in all: each normally sends one
            // command, an empty OID sends none, and an expression sends one per operand.
            result = sendRequest(printer, printer.oidDefinition.oidPrinterColor, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.counter.printerColor = result.getLong();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            // If a counter OID is an arithmetic expression, sendRequest returns status 0 even when
            // none of its operands answered, with Globals.unsetValue as the value. In that case
            // this counter is overwritten from that fallback instead of keeping its previous
            // value.
            result = sendRequest(printer, printer.oidDefinition.oidPagesMonoA4, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.counter.pagesMonoA4 = result.getLong();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            result = sendRequest(printer, printer.oidDefinition.oidPagesColorA4, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.counter.pagesColorA4 = result.getLong();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            result = sendRequest(printer, printer.oidDefinition.oidPagesMonoA5, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.counter.pagesMonoA5 = result.getLong();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            result = sendRequest(printer, printer.oidDefinition.oidPagesColorA5, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.counter.pagesColorA5 = result.getLong();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            result = sendRequest(printer, printer.oidDefinition.oidPagesMonoA3, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.counter.pagesMonoA3 = result.getLong();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            result = sendRequest(printer, printer.oidDefinition.oidPagesColorA3, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.counter.pagesColorA3 = result.getLong();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            // The copier, fax and scanner counters follow the same pattern. Each one is written
            // under its own lock acquisition as soon as its reply arrives, so printer.counter
            // fills in gradually during the poll.
            result = sendRequest(printer, printer.oidDefinition.oidCopierMono, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.counter.copierMono = result.getLong();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            result = sendRequest(printer, printer.oidDefinition.oidCopierColor, Globals.unsetValue, 0);

            if (result.status == 0)
            {

                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.counter.copierColor = result.getLong();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            result = sendRequest(printer, printer.oidDefinition.oidFaxMono, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.counter.faxMono = result.getLong();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            result = sendRequest(printer, printer.oidDefinition.oidFaxColor, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.counter.faxColor = result.getLong();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            result = sendRequest(printer, printer.oidDefinition.oidScannerCopier, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.counter.scannerCopier = result.getLong();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            result = sendRequest(printer, printer.oidDefinition.oidScannerOther, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.counter.scannerOther = result.getLong();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            result = sendRequest(printer, printer.oidDefinition.oidScannerFax, Globals.unsetValue, 0);

            if (result.status == 0)
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.counter.scannerFax = result.getLong();
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }

            // Returns true even if every counter after printerMono failed, because those failures
            // are not checked.
            return true;
        }

        /// <summary>
        /// Rebuilds printer.inputTrays by probing tray indices 1 to 10 with the default set's
        /// tray-type OID. An index whose type comes back as a value other than Globals.unset
        /// becomes an InputTray. Its capacity unit, name, model and description are always
        /// requested, and nine more fields only when agentConfig.fullTrays is set. On a type probe,
        /// status -1 returns false and keeps the trays already found, status 2 ends the scan with
        /// true, and any other failure skips that index while probing goes on.
        /// </summary>
        public bool getInputTrays(USBPrinter printer)
        {
            if (string.IsNullOrWhiteSpace(printer.definition.objectRequest.printerCMD) || !printer.definition.supportsOID)
            {
                return false;
            }
            if (printer.oidDefinition == null)
            {
                printer.oidDefinition = ModelDefinitionOid.getPrinterDefinition(printer);
            }

            if (printer.oidDefault == null)
            {
                printer.oidDefault = DefaultDefinitionOid.loadCr(ServiceConfig.oidDataPath + "/defaults.scmf");
            }

            if (printer.oidDefault == null)
            {
                return false;
            }

            ObjectRequestResult result = null;

            try
            {
                printer.printerLock.EnterWriteLock();
                // Clearing first makes trays that have gone since the last poll disappear. The
                // list is then refilled one Add at a time, so a reader that takes the lock during
                // the scan sees only the trays found so far.
                printer.inputTrays.Clear();
            }
            finally
            {
                printer.printerLock.ExitWriteLock();
            }
            // Each value of i replaces the '*' in the tray OIDs, so a type OID ending in '.*' is
            // asked for rows 1 through 10 and a tray at a higher index is never found.
            for (int i = 1; i <= 10; ++i)
            {
                result = sendRequest(printer, printer.oidDefault.oidInputTrayType, Globals.unset, i);

                // Globals.unset is also the fallback passed in, so a reply that no pattern matches
                // carries Globals.unset as its value and is treated as no tray at this index,
                // whatever its status.
                if (result.status == 0 && result.getInt() != Globals.unset)
                {
                    structs.InputTray inputTray = new structs.InputTray();
                    inputTray.trayIndex = i;
                    // The type must be copied out here, because result is reused for each
                    // following request and the next sendRequest replaces it.
                    inputTray.trayTyp = Convert.ToInt32(result.value);

                    // The tray is still a local object and not yet in printer.inputTrays. The
                    // write lock is held around these assignments anyway, and the tray becomes
                    // visible to readers only at the Add below.
                    result = sendRequest(printer, printer.oidDefault.oidInputTrayCapacityUnit, Globals.unset, i);
                    if (result.status == 0)
                    {
                        try
                        {
                            printer.printerLock.EnterWriteLock();
                            inputTray.trayCapacityUnitType = result.getInt();
                        }
                        finally
                        {
                            printer.printerLock.ExitWriteLock();
                        }
                    }

                    // Text fields pass an empty string as the fallback handed to handleResult,
                    // while numeric fields pass Globals.unset or Globals.unsetValue.
                    result = sendRequest(printer, printer.oidDefault.oidInputTrayName, "", i);
                    if (result.status == 0)
                    {
                        try
                        {
                            printer.printerLock.EnterWriteLock();
                            inputTray.trayName = result.getString();
                        }
                        finally
                        {
                            printer.printerLock.ExitWriteLock();
                        }
                    }

                    result = sendRequest(printer, printer.oidDefault.oidInputTrayModel, "", i);
                    if (result.status == 0)
                    {
                        try
                        {
                            printer.printerLock.EnterWriteLock();
                            inputTray.trayModel = result.getString();
                        }
                        finally
                        {
                            printer.printerLock.ExitWriteLock();
                        }
                    }

                    result = sendRequest(printer, printer.oidDefault.oidInputTrayDescription, "", i);
                    if (result.status == 0)
                    {
                        try
                        {
                            printer.printerLock.EnterWriteLock();
                            inputTray.trayDesc = result.getString();
                        }
                        finally
                        {
                            printer.printerLock.ExitWriteLock();
                        }
                    }

                    // With fullTrays off, each tray found costs five requests: type, capacity
                    // unit, name, model and description. With it on, each tray costs fourteen.
                    // Example: three trays at indices 1 to 3 with fullTrays on and no status 2
                    // take 3 × 14 = 42 requests plus seven empty probes for indices 4 to 10, 49 in
                    // all.
                    if (ServiceConfig.agentConfig.fullTrays)
                    {
                        result = sendRequest(printer, printer.oidDefault.oidInputTrayVersion, "", i);
                        if (result.status == 0)
                        {
                            try
                            {
                                printer.printerLock.EnterWriteLock();
                                inputTray.trayVersion= result.getString();
                            }
                            finally
                            {
                                printer.printerLock.ExitWriteLock();
                            }
                        }

                        result = sendRequest(printer, printer.oidDefault.oidInputTrayMediaType, "", i);
                        if (result.status == 0)
                        {
                            try
                            {
                                printer.printerLock.EnterWriteLock();
                                inputTray.trayMediaType = result.getString();
                            }
                            finally
                            {
                                printer.printerLock.ExitWriteLock();
                            }
                        }

                        result = sendRequest(printer, printer.oidDefault.oidInputTraySerialNo, "", i);
                        if (result.status == 0)
                        {
                            try
                            {
                                printer.printerLock.EnterWriteLock();
                                inputTray.traySerialNo = result.getString();
                            }
                            finally
                            {
                                printer.printerLock.ExitWriteLock();
                            }
                        }

                        result = sendRequest(printer, printer.oidDefault.oidInputTrayVendorName, "", i);
                        if (result.status == 0)
                        {
                            try
                            {
                                printer.printerLock.EnterWriteLock();
                                inputTray.trayVendorName = result.getString();
                            }
                            finally
                            {
                                printer.printerLock.ExitWriteLock();
                            }
                        }

                        result = sendRequest(printer, printer.oidDefault.oidInputTrayMediaName, "", i);
                        if (result.status == 0)
                        {
                            try
                            {
                                printer.printerLock.EnterWriteLock();
                                inputTray.trayMediaName = result.getString();
                            }
                            finally
                            {
                                printer.printerLock.ExitWriteLock();
                            }
                        }

                        result = sendRequest(printer, printer.oidDefault.oidInputTrayMediaColor, "", i);
                        if (result.status == 0)
                        {
                            try
                            {
                                printer.printerLock.EnterWriteLock();
                                inputTray.trayMediaColor = result.getString();
                            }
                            finally
                            {
                                printer.printerLock.ExitWriteLock();
                            }
                        }

                        result = sendRequest(printer, printer.oidDefault.oidInputTrayDimUnit, Globals.unset, i);
                        if (result.status == 0)
                        {
                            try
                            {
                                printer.printerLock.EnterWriteLock();
                                inputTray.trayDimensionUnitType = result.getInt();
                            }
                            finally
                            {
                                printer.printerLock.ExitWriteLock();
                            }
                        }

                        result = sendRequest(printer, printer.oidDefault.oidInputTrayDimMaxX, Globals.unsetValue, i);
                        if (result.status == 0)
                        {
                            try
                            {
                                printer.printerLock.EnterWriteLock();
                                inputTray.trayDimMaxX = result.getInt();
                            }
                            finally
                            {
                                printer.printerLock.ExitWriteLock();
                            }
                        }

                        result = sendRequest(printer, printer.oidDefault.oidInputTrayDimMaxY, Globals.unsetValue, i);
                        if (result.status == 0)
                        {
                            try
                            {
                                printer.printerLock.EnterWriteLock();
                                inputTray.trayDimMaxY = result.getInt();
                            }
                            finally
                            {
                                printer.printerLock.ExitWriteLock();
                            }
                        }
                    }
                    // Each tray is added once, after all of its fields are filled, so readers of
                    // the list never see a half-built tray.
                    try
                    {
                        printer.printerLock.EnterWriteLock();
                        printer.inputTrays.Add(inputTray);
                    }
                    finally
                    {
                        printer.printerLock.ExitWriteLock();
                    }
                    // Once a tray is added, the scan moves to the next index whatever the statuses
                    // of its detail requests were. Only the status of a type probe that found no
                    // tray can stop the loop.
                    continue;
                }
                else
                {
                    // handleResult reports -1 for an empty reply and sendRequest reports it for an
                    // empty OID; the patterns may set it too. The method then returns false,
                    // keeping the trays already added.
                    if (result.status == -1)
                    {
                        return false;
                    }
                    else if (result.status == 2)
                    {
                        // Status 2 is not produced directly by sendRequest or handleResult. Here
                        // it is treated as the end of the tray table: the scan stops and the
                        // method returns true.
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Refreshes the maximum level, current level and status of each tray already in
        /// printer.inputTrays, addressing each tray by the trayIndex recorded during getInputTrays.
        /// It discovers no trays itself, so with an empty list it does nothing and returns true.
        /// Status -1 on a max-level request returns false at once, leaving the later trays
        /// unrefreshed, while failures of the other two requests are ignored.
        /// </summary>
        public bool getInputTrayLevels(USBPrinter printer)
        {
            if (string.IsNullOrWhiteSpace(printer.definition.objectRequest.printerCMD) || !printer.definition.supportsOID)
            {
                return false;
            }
            if (printer.oidDefinition == null)
            {
                printer.oidDefinition = ModelDefinitionOid.getPrinterDefinition(printer);
            }

            if (printer.oidDefault == null)
            {
                printer.oidDefault = DefaultDefinitionOid.loadCr(ServiceConfig.oidDataPath + "/defaults.scmf");
            }

            if (printer.oidDefault == null)
            {
                return false;
            }

            ObjectRequestResult result = null;

            // Assigning tray fields through the foreach variable compiles only because InputTray
            // is a reference type, so the updates land in the objects held by the list. The list
            // is enumerated without holding printerLock, so this loop relies on getInputTrays not
            // clearing or adding to the list while it runs.
            foreach (structs.InputTray tray in printer.inputTrays)
            {
                // Using trayIndex rather than the position in the list keeps each request aligned
                // with the device's table when discovery skipped indices. Example: trays found at
                // 1, 2 and 4 are asked at 1, 2 and 4, not at 1, 2 and 3.
                result = sendRequest(printer, printer.oidDefault.oidInputTrayMaxLevel, Globals.unsetValue, tray.trayIndex);
                if (result.status == 0)
                {
                    try
                    {
                        printer.printerLock.EnterWriteLock();
                        tray.trayMaxLevel = result.getInt();
                    }
                    finally
                    {
                        printer.printerLock.ExitWriteLock();
                    }
                }
                else if (result.status == -1)
                {
                    return false;
                }

                result = sendRequest(printer, printer.oidDefault.oidInputTrayLevel, Globals.unsetValue, tray.trayIndex);
                if (result.status == 0)
                {
                    try
                    {
                        printer.printerLock.EnterWriteLock();
                        tray.trayLevel = result.getInt();
                    }
                    finally
                    {
                        printer.printerLock.ExitWriteLock();
                    }
                }

                result = sendRequest(printer, printer.oidDefault.oidInputTrayStatus, Globals.unset, tray.trayIndex);
                if (result.status == 0)
                {
                    try
                    {
                        printer.printerLock.EnterWriteLock();
                        tray.trayStatus = result.getInt();
                    }
                    finally
                    {
                        printer.printerLock.ExitWriteLock();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Does for output bins what getInputTrays does for input trays: it clears
        /// printer.outputTrays, probes indices 1 to 10 with the output-type OID and builds an
        /// OutputTray for each answer other than Globals.unset. Capacity unit, name, model and
        /// description are always requested. fullTrays adds version, serial number, vendor name,
        /// dimension unit and maximum X and Y. The same status rules apply: -1 on a type probe
        /// returns false, 2 ends the scan with true, and anything else skips the index.
        /// </summary>
        public bool getOutputTrays(USBPrinter printer)
        {
            if (string.IsNullOrWhiteSpace(printer.definition.objectRequest.printerCMD) || !printer.definition.supportsOID)
            {
                return false;
            }
            if (printer.oidDefinition == null)
            {
                printer.oidDefinition = ModelDefinitionOid.getPrinterDefinition(printer);
            }

            if (printer.oidDefault == null)
            {
                printer.oidDefault = DefaultDefinitionOid.loadCr(ServiceConfig.oidDataPath + "/defaults.scmf");
            }

            if (printer.oidDefault == null)
            {
                return false;
            }

            ObjectRequestResult result = null;

            try
            {
                printer.printerLock.EnterWriteLock();
                // As with the input trays, the list is empty between this Clear and the first Add
                // below, and grows one bin at a time during the scan.
                printer.outputTrays.Clear();
            }
            finally
            {
                printer.printerLock.ExitWriteLock();
            }
            for (int i = 1; i <= 10; ++i)
            {
                result = sendRequest(printer, printer.oidDefault.oidOutputTrayType, Globals.unset, i);

                if (result.status == 0 && result.getInt() != Globals.unset)
                {
                    structs.OutputTray outputTray = new structs.OutputTray();
                    outputTray.trayIndex = i;
                    // The type is copied out before the capacity-unit request reuses result.
                    outputTray.trayTyp = Convert.ToInt32(result.value);
                    result = sendRequest(printer, printer.oidDefault.oidOutputTrayCapacityUnit, Globals.unset, i);
                    if (result.status == 0)
                    {
                        try
                        {
                            printer.printerLock.EnterWriteLock();
                            outputTray.trayCapacityUnitType = result.getInt();
                        }
                        finally
                        {
                            printer.printerLock.ExitWriteLock();
                        }
                    }

                    result = sendRequest(printer, printer.oidDefault.oidOutputTrayName, "", i);
                    if (result.status == 0)
                    {
                        try
                        {
                            printer.printerLock.EnterWriteLock();
                            outputTray.trayName = result.getString();
                        }
                        finally
                        {
                            printer.printerLock.ExitWriteLock();
                        }
                    }

                    result = sendRequest(printer, printer.oidDefault.oidOutputTrayModel, "", i);
                    if (result.status == 0)
                    {
                        try
                        {
                            printer.printerLock.EnterWriteLock();
                            outputTray.trayModel = result.getString();
                        }
                        finally
                        {
                            printer.printerLock.ExitWriteLock();
                        }
                    }

                    result = sendRequest(printer, printer.oidDefault.oidOutputTrayDescription, "", i);
                    if (result.status == 0)
                    {
                        try
                        {
                            printer.printerLock.EnterWriteLock();
                            outputTray.trayDesc = result.getString();
                        }
                        finally
                        {
                            printer.printerLock.ExitWriteLock();
                        }
                    }

                    // fullTrays adds six requests per bin here, three fewer than on the input
                    // side, because media type, media name and media colour are not requested for
                    // output bins.
                    if (ServiceConfig.agentConfig.fullTrays)
                    {
                        result = sendRequest(printer, printer.oidDefault.oidOutputTrayVersion, "", i);
                        if (result.status == 0)
                        {
                            try
                            {
                                printer.printerLock.EnterWriteLock();
                                outputTray.trayVersion = result.getString();
                            }
                            finally
                            {
                                printer.printerLock.ExitWriteLock();
                            }
                        }

                        result = sendRequest(printer, printer.oidDefault.oidOutputTraySerialNo, "", i);
                        if (result.status == 0)
                        {
                            try
                            {
                                printer.printerLock.EnterWriteLock();
                                outputTray.traySerialNo = result.getString();
                            }
                            finally
                            {
                                printer.printerLock.ExitWriteLock();
                            }
                        }

                        result = sendRequest(printer, printer.oidDefault.oidOutputTrayVendorName, "", i);
                        if (result.status == 0)
                        {
                            try
                            {
                                printer.printerLock.EnterWriteLock();
                                outputTray.trayVendorName = result.getString();
                            }
                            finally
                            {
                                printer.printerLock.ExitWriteLock();
                            }
                        }

                        result = sendRequest(printer, printer.oidDefault.oidOutputTrayDimUnit, Globals.unset, i);
                        if (result.status == 0)
                        {
                            try
                            {
                                printer.printerLock.EnterWriteLock();
                                outputTray.trayDimensionUnitType = result.getInt();
                            }
                            finally
                            {
                                printer.printerLock.ExitWriteLock();
                            }
                        }

                        result = sendRequest(printer, printer.oidDefault.oidOutputTrayDimMaxX, Globals.unset, i);
                        if (result.status == 0)
                        {
                            try
                            {
                                printer.printerLock.EnterWriteLock();
                                outputTray.trayDimMaxX = result.getInt();
                            }
                            finally
                            {
                                printer.printerLock.ExitWriteLock();
                            }
                        }

                        result = sendRequest(printer, printer.oidDefault.oidOutputTrayDimMaxY, Globals.unset, i);
                        if (result.status == 0)
                        {
                            try
                            {
                                printer.printerLock.EnterWriteLock();
                                outputTray.trayDimMaxY = result.getInt();
                            }
                            finally
                            {
                                printer.printerLock.ExitWriteLock();
                            }
                        }
                    }

                    // Each bin is published once, after all its fields are filled, so no reader
                    // sees a partly built bin in the list.
                    try
                    {
                        printer.printerLock.EnterWriteLock();
                        printer.outputTrays.Add(outputTray);
                    }
                    finally
                    {
                        printer.printerLock.ExitWriteLock();
                    }
                    continue;
                }
                else
                {
                    // Same handling as for input trays: -1 on a type probe returns false and keeps
                    // the bins already found, 2 ends the scan, and any other status moves on to
                    // the next index.
                    if (result.status == -1)
                    {
                        return false;
                    }
                    else if (result.status == 2)
                    {
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Refreshes the state of each bin already in printer.outputTrays: maximum level, current
        /// level, delivery orientation, stacking order and status, each addressed by the bin's
        /// trayIndex. Only -1 on the max-level request aborts with false; the other four values are
        /// written on status 0 and otherwise ignored. Nothing is discovered here, so getOutputTrays
        /// must have filled the list first.
        /// </summary>
        public bool getOutputTrayLevels(USBPrinter printer)
        {
            if (string.IsNullOrWhiteSpace(printer.definition.objectRequest.printerCMD) || !printer.definition.supportsOID)
            {
                return false;
            }
            if (printer.oidDefinition == null)
            {
                printer.oidDefinition = ModelDefinitionOid.getPrinterDefinition(printer);
            }

            if (printer.oidDefault == null)
            {
                printer.oidDefault = DefaultDefinitionOid.loadCr(ServiceConfig.oidDataPath + "/defaults.scmf");
            }

            if (printer.oidDefault == null)
            {
                return false;
            }

            ObjectRequestResult result = null;

            // OutputTray must be a reference type for these assignments through the foreach
            // variable to compile, so the values are written into the bins held by the list, which
            // is enumerated without the lock.
            foreach (structs.OutputTray outputTray in printer.outputTrays)
            {
                // The max-level request is the only one whose failure is checked, so it serves as
                // the reachability probe for each bin. A -1 for one bin stops the loop before any
                // bin after it in the list is refreshed.
                result = sendRequest(printer, printer.oidDefault.oidOutputTrayMaxLevel, Globals.unsetValue, outputTray.trayIndex);
                if (result.status == 0)
                {
                    try
                    {
                        printer.printerLock.EnterWriteLock();
                        outputTray.trayMaxLevel = result.getInt();
                    }
                    finally
                    {
                        printer.printerLock.ExitWriteLock();
                    }
                }
                else if (result.status == -1)
                {
                    return false;
                }

                result = sendRequest(printer, printer.oidDefault.oidOutputTrayLevel, Globals.unsetValue, outputTray.trayIndex);
                if (result.status == 0)
                {
                    try
                    {
                        printer.printerLock.EnterWriteLock();
                        outputTray.trayLevel = result.getInt();
                    }
                    finally
                    {
                        printer.printerLock.ExitWriteLock();
                    }
                }

                result = sendRequest(printer, printer.oidDefault.oidOutputTrayDeliveryOrientation, Globals.unset, outputTray.trayIndex);
                if (result.status == 0)
                {
                    try
                    {
                        printer.printerLock.EnterWriteLock();
                        outputTray.trayDeliveryOrientation = result.getInt();
                    }
                    finally
                    {
                        printer.printerLock.ExitWriteLock();
                    }
                }
                result = sendRequest(printer, printer.oidDefault.oidOutputTrayStackingOrder, Globals.unset, outputTray.trayIndex);
                if (result.status == 0)
                {
                    try
                    {
                        printer.printerLock.EnterWriteLock();
                        outputTray.trayStackingOrder = result.getInt();
                    }
                    finally
                    {
                        printer.printerLock.ExitWriteLock();
                    }
                }

                result = sendRequest(printer, printer.oidDefault.oidOutputTrayStatus, Globals.unset, outputTray.trayIndex);
                if (result.status == 0)
                {
                    try
                    {
                        printer.printerLock.EnterWriteLock();
                        outputTray.trayStatus = result.getInt();
                    }
                    finally
                    {
                        printer.printerLock.ExitWriteLock();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Rebuilds printer.supplies by probing up to 20 supply indices with the default set's
        /// toner-type OID, using the same discovery pattern as the tray scans. For each index that
        /// answers, it reads the description, filling type, supply unit and colour index. For types
        /// listed in coloredTonerSet it also reads a colour name. On a type probe, status -1
        /// returns false and status 2 ends the scan with true.
        /// </summary>
        public bool getSupplies(USBPrinter printer)
        {
            if (string.IsNullOrWhiteSpace(printer.definition.objectRequest.printerCMD) || !printer.definition.supportsOID)
            {
                return false;
            }
            if (printer.oidDefinition == null)
            {
                printer.oidDefinition = ModelDefinitionOid.getPrinterDefinition(printer);
            }

            if (printer.oidDefault == null)
            {
                printer.oidDefault = DefaultDefinitionOid.loadCr(ServiceConfig.oidDataPath + "/defaults.scmf");
            }

            if (printer.oidDefault == null)
            {
                return false;
            }

            ObjectRequestResult result = null;

            try
            {
                printer.printerLock.EnterWriteLock();
                printer.supplies.Clear();
            }
            finally
            {
                printer.printerLock.ExitWriteLock();
            }
            // Twenty indices are probed, so a supply at an index above 20 is never found.
            for (int i = 1; i <= 20; ++i)
            {
                result = sendRequest(printer, printer.oidDefault.oidTonerTyp, Globals.unset, i);
                // Same test as in the tray scans: a type equal to the Globals.unset fallback means
                // there is no supply at this index.
                if (result.status == 0 && result.getInt() != Globals.unset)
                {
                    structs.Supply supply = new structs.Supply();
                    supply.tonerIndex = i;
                    supply.tonerType = Convert.ToInt32(result.value);

                    // Unlike in the tray scans, these fields are set without the write lock. The
                    // supply is a local object that no reader can reach until the Add below.
                    result = sendRequest(printer, printer.oidDefault.oidTonerDescription, "", i);
                    if (result.status == 0)
                    {
                        supply.tonerDescription = result.getString();
                    }
                    result = sendRequest(printer, printer.oidDefault.oidTonerFillingType, Globals.unset, i);
                    if (result.status == 0)
                    {
                        supply.tonerFillingType = result.getInt();
                    }
                    result = sendRequest(printer, printer.oidDefault.oidTonerSupplyUnit, Globals.unset, i);
                    if (result.status == 0)
                    {
                        supply.tonerUnitType = result.getInt();
                    }
                    // colorIndex is read from the supply's own row and used below as the index
                    // into the colour table. If this request fails, colorIndex keeps its Supply
                    // default and that value is used as the index instead.
                    result = sendRequest(printer, printer.oidDefault.oidTonerColorIndex, Globals.unset, i);
                    if (result.status == 0)
                    {
                        supply.colorIndex = result.getInt();
                    }

                    // Only toner types in coloredTonerSet get a colour. Supplies of other types
                    // keep isColorant, tonerColorName and tonerColor at their Supply defaults.
                    if (coloredTonerSet.contains(supply.tonerType))
                    {
                        // The index here is colorIndex, not tonerIndex, because the colour name is
                        // read from the row the supply points to. Example: supply 2 with
                        // colorIndex 3 asks the colour OID with its '*' replaced by 3.
                        result = sendRequest(printer, printer.oidDefault.oidTonerColor, Globals.unset, supply.colorIndex);
                        if (result.status == 0)
                        {
                            supply.tonerColorName = result.getString();
                            // The colour name string is mapped through TonerColor.getValue; the
                            // fallback below uses the overload of the same method that takes the
                            // enum.
                            supply.tonerColor = TonerColor.getValue(supply.tonerColorName);
                            supply.isColorant = true;
                        }
                        else
                        {
                            // When the colour lookup fails, the supply is still marked as a
                            // colorant and falls back to black, so every supply of a listed type
                            // ends up with tonerColorName set.
                            supply.isColorant = true;
                            supply.tonerColorName = "black";
                            supply.tonerColor = TonerColor.getValue(enums.TONERCOLOR.black);
                        }
                    }
                    try
                    {
                        printer.printerLock.EnterWriteLock();
                        printer.supplies.Add(supply);
                    }
                    finally
                    {
                        printer.printerLock.ExitWriteLock();
                    }
                    continue;
                }
                else
                {
                    // -1 returns false with the supplies already added, 2 ends the scan with true,
                    // and any other status moves on to the next index.
                    if (result.status == -1)
                    {
                        return false;
                    }
                    else if (result.status == 2)
                    {
                        break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Refreshes the maximum and current level of each supply in printer.supplies. If the list
        /// is empty, it first runs getSupplies and ignores its return value, so a failed discovery
        /// leaves nothing, or only the supplies found before the failure, to refresh, and the
        /// method can still return true. Status -1 on a max-level request returns false and skips
        /// the remaining supplies.
        /// </summary>
        public bool getSupplyLevels(USBPrinter printer)
        {
            if (string.IsNullOrWhiteSpace(printer.definition.objectRequest.printerCMD) || !printer.definition.supportsOID)
            {
                return false;
            }
            if (printer.oidDefinition == null)
            {
                printer.oidDefinition = ModelDefinitionOid.getPrinterDefinition(printer);
            }

            if (printer.oidDefault == null)
            {
                printer.oidDefault = DefaultDefinitionOid.loadCr(ServiceConfig.oidDataPath + "/defaults.scmf");
            }

            if (printer.oidDefault == null)
            {
                return false;
            }

            ObjectRequestResult result = null;
            // An empty list is what triggers discovery, so for a printer on which no supply is
            // ever found, every call repeats the scan.
            if (printer.supplies.Count == 0)
            {
                getSupplies(printer);
            }

            // Supply must be a reference type for these assignments through the foreach variable
            // to compile, so the levels are written into the objects held by the list.
            foreach (structs.Supply supply in printer.supplies)
            {
                result = sendRequest(printer, printer.oidDefault.oidTonerMaxLevel, Globals.unsetValue, supply.tonerIndex);
                if (result.status == 0)
                {
                    try
                    {
                        printer.printerLock.EnterWriteLock();
                        supply.tonerMaxLevel = result.getInt();
                    }
                    finally
                    {
                        printer.printerLock.ExitWriteLock();
                    }
                }
                else if (result.status == -1)
                {
                    return false;
                }

                result = sendRequest(printer, printer.oidDefault.oidTonerLevel, Globals.unsetValue, supply.tonerIndex);
                if (result.status == 0)
                {
                    try
                    {
                        printer.printerLock.EnterWriteLock();
                        supply.tonerLevel = result.getInt();
                    }
                    finally
                    {
                        printer.printerLock.ExitWriteLock();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Rebuilds printer.alerts from the device's alert table. It first asks the default set's
        /// alert-events OID for a count, then walks rows 1 to that count. For each row whose alert
        /// code is not Globals.unset it reads uptime, description, severity level, training level,
        /// group, group index and time. Status -1 on a code request aborts with false. Rows that
        /// fail any other way are skipped without ending the loop, and if the count itself is
        /// unavailable the method returns true with an empty list.
        /// </summary>
        public bool getAlertData(USBPrinter printer)
        {
            if (string.IsNullOrWhiteSpace(printer.definition.objectRequest.printerCMD) || !printer.definition.supportsOID)
            {
                return false;
            }
            if (printer.oidDefinition == null)
            {
                printer.oidDefinition = ModelDefinitionOid.getPrinterDefinition(printer);
            }

            if (printer.oidDefault == null)
            {
                printer.oidDefault = DefaultDefinitionOid.loadCr(ServiceConfig.oidDataPath + "/defaults.scmf");
            }

            if (printer.oidDefault == null)
            {
                return false;
            }

            ObjectRequestResult result = null;

            try
            {
                printer.printerLock.EnterWriteLock();
                // Clearing first means the list holds only the current table; when the count
                // request fails, the alerts end up empty rather than stale.
                printer.alerts.Clear();
            }
            finally
            {
                printer.printerLock.ExitWriteLock();
            }
            // The count is a single value and is asked at index 0. A reply equal to the
            // Globals.unset fallback counts as no count, and no rows are read.
            result = sendRequest(printer, printer.oidDefault.oidPrtAlertEvents, Globals.unset, 0);
            if (result.status == 0 && result.getInt() != Globals.unset)
            {
                // The count drives the loop directly, so 0 or a negative count reads no rows.
                // Example: a count of 3 reads rows 1, 2 and 3. If the code request for row 2 fails
                // with a status other than -1, the list ends up with the alerts from rows 1 and 3.
                int count = result.getInt();

                for (int i = 1; i <= count; ++i)
                {
                    result = sendRequest(printer, printer.oidDefault.oidPrtAlertCode, Globals.unset, i);

                    // As in the other scans, a code equal to the Globals.unset fallback means the
                    // row is treated as missing.
                    if (result.status == 0 && result.getInt() != Globals.unset)
                    {
                        structs.Alert alert = new structs.Alert();
                        alert.alertIndex = i;
                        alert.alertCode = result.getInt();

                        // The uptime is asked with the row index i, which changes the request only
                        // if the configured OID contains '*'.
                        result = sendRequest(printer, printer.oidDefault.oidDeviceUptime, Globals.unset, i);

                        if (result.status == 0)
                        {
                            alert.sysUpTime = result.getLong();
                        }

                        // The alert fields are set without the lock because the alert is not yet
                        // in the shared list; it is published by the Add below once all its fields
                        // are filled.
                        result = sendRequest(printer, printer.oidDefault.oidPrtAlertDescription, "", i);
                        if (result.status == 0)
                        {
                            alert.alertDescription = result.getString();
                        }
                        result = sendRequest(printer, printer.oidDefault.oidPrtAlertServerityLevel, Globals.unset, i);
                        if (result.status == 0)
                        {
                            alert.alertLevel = result.getInt();
                        }

                        result = sendRequest(printer, printer.oidDefault.oidPrtAlertTrainingLevel, Globals.unset, i);
                        if (result.status == 0)
                        {
                            alert.alertTrainingLevel = result.getInt();
                        }

                        result = sendRequest(printer, printer.oidDefault.oidPrtAlertGroup, Globals.unset, i);
                        if (result.status == 0)
                        {
                            alert.alertGroup = result.getInt();
                        }

                        result = sendRequest(printer, printer.oidDefault.oidPrtAlertGroupIndex, Globals.unset, i);
                        if (result.status == 0)
                        {
                            alert.alertGroupIndex = result.getInt();
                        }

                        result = sendRequest(printer, printer.oidDefault.oidPrtAlertTime, Globals.unset, i);

                        if (result.status == 0)
                        {
                            // The empty catch swallows any exception from getLong, so a time value
                            // that cannot be converted leaves alertTime at its default while the
                            // alert is still added.
                            try
                            {
                                alert.alertTime = result.getLong();
                            }
                            catch
                            {
                            }
                        }
                        try
                        {
                            printer.printerLock.EnterWriteLock();
                            printer.alerts.Add(alert);
                        }
                        finally
                        {
                            printer.printerLock.ExitWriteLock();
                        }
                        continue;
                    }
                    else if (result.status == -1)
                    {
                        // Only -1 on a code request aborts, keeping the alerts already added. Any
                        // other failure falls through, and the loop goes on to the next row.
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Turns a raw reply string into an ObjectRequestResult. A null, empty or whitespace reply
        /// yields status -1 with the caller's fallback as value, the only failure this method
        /// reports by itself. Otherwise the reply is split into lines by the definition's rowMarker
        /// regular expression, and each configured RequestPattern is applied in turn to a new
        /// result object. A pattern that returns false resets value to the fallback. A pattern that
        /// throws is logged and skipped, so later patterns still run and may overwrite what earlier
        /// ones set.
        /// </summary>
        private ObjectRequestResult handleResult(string result, USBPrinter printer, object defaultValue)
        {
            ObjectRequestResult returnResult = new ObjectRequestResult();
            returnResult.value = defaultValue;
            returnResult.status = -1;
            if (!string.IsNullOrWhiteSpace(result))
            {
                // The regular expression is built from rowMarker on every call. An invalid
                // rowMarker throws here, outside the per-pattern try, and the exception reaches
                // the caller.
                System.Text.RegularExpressions.Regex rexRowMarker = new System.Text.RegularExpressions.Regex(printer.definition.rowMarker);
                String[] lines = rexRowMarker.Split(result.ToString());
                // Replacing the result drops the -1 and the fallback value set above. Status and
                // value now start from the new ObjectRequestResult's own initial state and come
                // from whatever the patterns write.
                returnResult = new ObjectRequestResult();

                foreach (RequestPattern pattern in printer.definition.objectRequest.patterns)
                {
                    try
                    {
                        if (!pattern.handlePattern(returnResult, lines, printer.definition.objectRequest, defaultValue))
                        {
                            returnResult.value = defaultValue;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is logged with the printer name and the exception, and the
                        // loop continues with the next pattern.
                        ServiceConfig.logger.LogError("Fehler bei Variablen Pattern Verarbeitung für Drucker: " + printer.printerName, ex, 500);
                    }
                }
            }
            return returnResult;
        }

        /// <summary>
        /// Resolves one OID into a request, sends it and parses the reply. An empty OID returns
        /// status -1 with the fallback value and sends nothing. Otherwise '?' in the OID becomes
        /// the printer's mainDeviceIndex and '*' becomes the caller's index. An OID containing an
        /// arithmetic operator is evaluated by Calculator from one request per operand. Any other
        /// OID goes through oidToNumber into the {oid} placeholders of the command and response
        /// templates, then through PCLPrinter.sendPCLCommand and handleResult.
        /// </summary>
        private ObjectRequestResult sendRequest(USBPrinter printer, string oid, object defaultValue, int index)
        {
            if (string.IsNullOrEmpty(oid))
            {
                // Nothing is sent, so an empty OID costs no round trip. Callers see it as status
                // -1, just like an unanswered request, and the methods that treat -1 as fatal stop
                // here.
                return new ObjectRequestResult() { value = defaultValue, status = -1 };
            }
            // The command and response templates come from the model's objectRequest definition,
            // and both carry an {oid} placeholder that is filled for each request.
            string _requestData = printer.definition.objectRequest.printerCMD;
            string _responseMarker = printer.definition.objectRequest.printerResponse;

            // Example: with mainDeviceIndex 1 and index 2,
            // 'printmib.prtInput.prtInputTable.prtInputEntry.prtInputMaxCapacity.?.*' becomes
            // '….prtInputMaxCapacity.1.2', and oidToNumber later turns it into
            // '.1.3.6.1.2.1.43.8.2.1.9.1.2'.
            string _requestOid = oid.Replace("?", printer.mainDeviceIndex.ToString());
            _requestOid = _requestOid.Replace("*", index.ToString());

            // Any of these characters switches to expression mode, in which Calculator parses the
            // OID string and each variable it finds is an OID to request.
            if (_requestOid.Contains("+") || _requestOid.Contains("-") || _requestOid.Contains("*") || _requestOid.Contains("/"))
            {
                bool foundSomeValues = false;
                Calculator calc = new Calculator();

                calc.parse(_requestOid, true);
                // The variable names are copied to an array first because the loop assigns values
                // into the same collection it would otherwise be enumerating.
                foreach (string variable in calc.getFoundVariables().Keys.ToArray<string>())
                {
                    // The templates are reloaded for each variable, because the previous pass
                    // already put its own OID into the {oid} placeholder.
                    _requestData = printer.definition.objectRequest.printerCMD;
                    _responseMarker = printer.definition.objectRequest.printerResponse;

                    string _oid = this.oidToNumber(variable);
                    _requestData = _requestData.Replace("{oid}", _oid);
                    _responseMarker = _responseMarker.Replace("{oid}", _oid);

                    PCLRequest _result = null;

                    _result = PCLPrinter.sendPCLCommand(printer, printer.definition.objectRequest, _requestData, _responseMarker, true, true, true);
                    // When sendPCLCommand returns null, the ?. operator passes a null reply, which
                    // handleResult reports as status -1 with the fallback value.
                    ObjectRequestResult variableResult = handleResult(_result?.responseMessage, printer, defaultValue);

                    // For a result of type 4 the decoded string is appended to the debug line; for
                    // every other type only the raw request result is logged.
                    if (variableResult.type == 4)
                    {
                        ServiceConfig.logger.LogDebug("Result OID Request: " + _requestOid + " -> " + _result + "DECODED=" + variableResult.getString(), 998);
                    }
                    else
                    {
                        ServiceConfig.logger.LogDebug("Result OID Request: " + _requestOid + " -> " + _result, 998);
                    }

                    // An operand whose value is not Globals.unsetValue supplies that value, and an
                    // operand without a value counts as 0. Example: 'a+b' with a answering 1200
                    // and b unanswered evaluates to 1200 + 0 = 1200. foundSomeValues records
                    // whether at least one operand answered.
                    if (variableResult.getLong() != Globals.unsetValue)
                    {
                        calc.getFoundVariables()[variable] = variableResult.getLong();
                        foundSomeValues = true;
                    }
                    else
                    {
                        calc.getFoundVariables()[variable] = 0;
                    }
                }

                // The calculated result always has type 0 and status 0, even when every operand
                // failed, so status -1 never comes out of this branch. Callers that check only the
                // status then store Globals.unsetValue.
                ObjectRequestResult calculatedResult = new ObjectRequestResult();
                calculatedResult.type = 0;
                calculatedResult.status = 0;
                if (foundSomeValues)
                {
                    calculatedResult.value = calc.calculateLong();
                }
                else
                {
                    calculatedResult.value = Globals.unsetValue;
                }

                return calculatedResult;
            }
            else
            {
                // A plain OID takes a single round trip, with the same numeric OID put into both
                // the command text and the response marker.
                string _oid = this.oidToNumber(_requestOid);
                _requestData = _requestData.Replace("{oid}", _oid);
                _responseMarker = _responseMarker.Replace("{oid}", _oid);

                PCLRequest _result = null;

                _result = PCLPrinter.sendPCLCommand(printer, printer.definition.objectRequest, _requestData, _responseMarker, true, true, true);
                ObjectRequestResult requestResult = handleResult(_result?.responseMessage, printer, defaultValue);

                if (requestResult.type == 4)
                {
                    ServiceConfig.logger.LogDebug("Result OID Request: " + _requestOid + " -> " + _result + "DECODED=" + requestResult.getString(), 998);
                }
                else
                {
                    ServiceConfig.logger.LogDebug("Result OID Request: " + _requestOid + " -> " + _result, 998);
                }

                // The parsed result is returned as it is, including any non-zero status the
                // patterns set, and each caller decides what that status means.
                return requestResult;
            }
        }

        /// <summary>
        /// Converts a symbolic SNMP OID such as 'system.sysUpTime.0' into dotted numeric form with
        /// a leading dot. It strips a leading dot, expands at most one known prefix to its numeric
        /// base, runs a fixed sequence of ReplaceI substitutions from object names to their
        /// numbers, and finally adds a leading dot if none is present. Numeric input passes through
        /// unchanged apart from the dot: '1.3.6.1.2.1.1.3.0' and '.1.3.6.1.2.1.1.3.0' both give
        /// '.1.3.6.1.2.1.1.3.0'.
        /// </summary>
        private string oidToNumber(string oid)
        {
            string returnValue = oid;

            // The leading dot is removed so the StartsWith prefix tests below can match; it is put
            // back at the end.
            if (returnValue.StartsWith("."))
            {
                returnValue = returnValue.Substring(1);
            }

            // Each prefix expansion yields a string that starts with a digit, so once one of these
            // five blocks has applied, none of the later prefix tests can match.
            if (returnValue.StartsWith("private."))
            {
                returnValue = returnValue.ReplaceI("private.", "1.3.6.1.4.");
            }

            if (returnValue.StartsWith("printmib."))
            {
                returnValue = returnValue.ReplaceI("printmib.", "1.3.6.1.2.1.43.");
            }

            if (returnValue.StartsWith("host."))
            {
                returnValue = returnValue.ReplaceI("host.", "1.3.6.1.2.1.25.");
            }

            // Example: 'system.sysUpTime.0' becomes '1.3.6.1.2.1.1.sysUpTime.0' here, then
            // '1.3.6.1.2.1.1.3.0' once sysUpTime is replaced below.
            if (returnValue.StartsWith("system."))
            {
                returnValue = returnValue.ReplaceI("system.", "1.3.6.1.2.1.1.");
            }

            if (returnValue.StartsWith("interfaces."))
            {
                returnValue = returnValue.ReplaceI("interfaces.", "1.3.6.1.2.1.2.");
            }

            // A fully spelled-out path is converted arc by arc:
            // 'iso.org.dod.internet.private.enterprises.' becomes '1.3.6.1.4.1.' after these six
            // replacements. The dot is part of each search text, so a name without a following dot
            // is not touched by these lines.
            returnValue = returnValue.ReplaceI("iso.", "1.");
            returnValue = returnValue.ReplaceI("org.", "3.");
            returnValue = returnValue.ReplaceI("dod.", "6.");
            returnValue = returnValue.ReplaceI("internet.", "1.");
            returnValue = returnValue.ReplaceI("private.", "4.");
            returnValue = returnValue.ReplaceI("enterprises.", "1.");
            // From here on each object name maps to its number within its group, while the group's
            // numeric path comes from the prefix handled above. Example: 'system.sysName.0' ends
            // as '.1.3.6.1.2.1.1.5.0'.
            returnValue = returnValue.ReplaceI("sysDescr", "1");
            returnValue = returnValue.ReplaceI("sysObjectID", "2");
            returnValue = returnValue.ReplaceI("sysUpTime", "3");
            returnValue = returnValue.ReplaceI("sysContact", "4");
            returnValue = returnValue.ReplaceI("sysName", "5");
            returnValue = returnValue.ReplaceI("sysLocation", "6");
            returnValue = returnValue.ReplaceI("sysServices", "7");
            // The bare words 'host' here and 'system' further down expand to full numeric bases
            // that already begin with a dot.
            returnValue = returnValue.ReplaceI("host", ".1.3.6.1.2.1.25");
            returnValue = returnValue.ReplaceI("hrSystem.", "1.");
            returnValue = returnValue.ReplaceI("hrSystemUptime", "1");
            returnValue = returnValue.ReplaceI("hrSystemDate", "2");
            returnValue = returnValue.ReplaceI("hrSystemInitialLoadDevice", "3");
            returnValue = returnValue.ReplaceI("hrSystemInitialLoadParameters", "4");
            returnValue = returnValue.ReplaceI("hrSystemNumUsers", "5");
            returnValue = returnValue.ReplaceI("hrSystemProcesses", "6");
            returnValue = returnValue.ReplaceI("hrSystemMaxProcesses", "7");
            returnValue = returnValue.ReplaceI("system", ".1.3.6.1.2.1.1");
            // Within each group, a longer name is replaced before any shorter name it begins with.
            // Example: hrStorageRamDisk is replaced before hrStorageRam; in the other order,
            // 'hrStorageRamDisk' would become '2Disk' and then stay that way.
            returnValue = returnValue.ReplaceI("hrStorage.", "2.");
            returnValue = returnValue.ReplaceI("hrStorageTypes", "1");
            returnValue = returnValue.ReplaceI("hrStorageOther", "1");
            returnValue = returnValue.ReplaceI("hrStorageRamDisk", "8");
            returnValue = returnValue.ReplaceI("hrStorageRam", "2");
            returnValue = returnValue.ReplaceI("hrStorageVirtualMemory", "3");
            returnValue = returnValue.ReplaceI("hrStorageFixedDisk", "4");
            returnValue = returnValue.ReplaceI("hrStorageRemovableDisk", "5");
            returnValue = returnValue.ReplaceI("hrStorageFloppyDisk", "6");
            returnValue = returnValue.ReplaceI("hrStorageCompactDisc", "7");
            returnValue = returnValue.ReplaceI("hrMemorySize", "2");
            returnValue = returnValue.ReplaceI("hrStorageTable", "3");
            returnValue = returnValue.ReplaceI("hrStorageEntry", "1");
            returnValue = returnValue.ReplaceI("hrStorageIndex", "1");
            returnValue = returnValue.ReplaceI("hrStorageType", "2");
            returnValue = returnValue.ReplaceI("hrStorageDescr", "3");
            returnValue = returnValue.ReplaceI("hrStorageAllocationUnits", "4");
            returnValue = returnValue.ReplaceI("hrStorageSize", "5");
            returnValue = returnValue.ReplaceI("hrStorageUsed", "6");
            returnValue = returnValue.ReplaceI("hrStorageAllocationFailures", "7");
            // The hrDevice group name with its dot maps to the group number and the device type
            // names map to their own numbers. hrDeviceTypes is listed before hrDeviceType for the
            // same prefix reason.
            returnValue = returnValue.ReplaceI("hrDevice.", "3.");
            returnValue = returnValue.ReplaceI("hrDeviceTypes", "1");
            returnValue = returnValue.ReplaceI("hrDeviceOther", "1");
            returnValue = returnValue.ReplaceI("hrDeviceUnknown", "2");
            returnValue = returnValue.ReplaceI("hrDeviceProcessor", "3");
            returnValue = returnValue.ReplaceI("hrDeviceNetwork", "4");
            returnValue = returnValue.ReplaceI("hrDevicePrinter", "5");
            returnValue = returnValue.ReplaceI("hrDeviceDiskStorage", "6");
            returnValue = returnValue.ReplaceI("hrDeviceVideo", "10");
            returnValue = returnValue.ReplaceI("hrDeviceAudio", "11");
            returnValue = returnValue.ReplaceI("hrDeviceCoprocessor", "12");
            returnValue = returnValue.ReplaceI("hrDeviceKeyboard", "13");
            returnValue = returnValue.ReplaceI("hrDeviceModem", "14");
            returnValue = returnValue.ReplaceI("hrDeviceParallelPort", "15");
            returnValue = returnValue.ReplaceI("hrDevicePointing", "16");
            returnValue = returnValue.ReplaceI("hrDeviceSerialPort", "17");
            returnValue = returnValue.ReplaceI("hrDeviceTape", "18");
            returnValue = returnValue.ReplaceI("hrDeviceClock", "19");
            returnValue = returnValue.ReplaceI("hrDeviceVolatileMemory", "20");
            returnValue = returnValue.ReplaceI("hrDeviceNonVolatileMemory", "21");
            // The device, processor, network, printer, disk and partition tables each use a group
            // name ending in a dot, followed by entry and column names that map to small numbers.
            returnValue = returnValue.ReplaceI("hrDeviceTable.", "2.");
            returnValue = returnValue.ReplaceI("hrDeviceEntry", "1");
            returnValue = returnValue.ReplaceI("hrDeviceIndex", "1");
            returnValue = returnValue.ReplaceI("hrDeviceType", "2");
            returnValue = returnValue.ReplaceI("hrDeviceDescr", "3");
            returnValue = returnValue.ReplaceI("hrDeviceID", "4");
            returnValue = returnValue.ReplaceI("hrDeviceStatus", "5");
            returnValue = returnValue.ReplaceI("hrDeviceErrors", "6");
            returnValue = returnValue.ReplaceI("hrProcessorTable.", "3.");
            returnValue = returnValue.ReplaceI("hrProcessorEntry", "1");
            returnValue = returnValue.ReplaceI("hrProcessorFrwID", "1");
            returnValue = returnValue.ReplaceI("hrProcessorLoad", "2");
            returnValue = returnValue.ReplaceI("hrNetworkTable.", "4.");
            returnValue = returnValue.ReplaceI("hrNetworkEntry", "1");
            returnValue = returnValue.ReplaceI("hrNetworkIfIndex", "1");
            returnValue = returnValue.ReplaceI("hrPrinterTable.", "5.");
            returnValue = returnValue.ReplaceI("hrPrinterEntry", "1");
            returnValue = returnValue.ReplaceI("hrPrinterStatus", "1");
            returnValue = returnValue.ReplaceI("hrPrinterDetectedErrorState", "2");
            returnValue = returnValue.ReplaceI("hrDiskStorageTable.", "6.");
            returnValue = returnValue.ReplaceI("hrDiskStorageEntry", "1");
            returnValue = returnValue.ReplaceI("hrDiskStorageAccess", "1");
            returnValue = returnValue.ReplaceI("hrDiskStorageMedia", "2");
            returnValue = returnValue.ReplaceI("hrDiskStorageRemoveble", "3");
            returnValue = returnValue.ReplaceI("hrDiskStorageCapacity", "4");
            returnValue = returnValue.ReplaceI("hrPartitionTable.", "7.");
            returnValue = returnValue.ReplaceI("hrPartitionEntry", "1");
            returnValue = returnValue.ReplaceI("hrPartitionIndex", "1");
            returnValue = returnValue.ReplaceI("hrPartitionLabel", "2");
            returnValue = returnValue.ReplaceI("hrPartitionID", "3");
            returnValue = returnValue.ReplaceI("hrPartitionSize", "4");
            returnValue = returnValue.ReplaceI("hrPartitionFSIndex", "5");
            // hrFSTypes. is replaced before hrFSType, which it begins with, and the file-system
            // type names map to their numbers within that group.
            returnValue = returnValue.ReplaceI("hrFSTable.", "8.");
            returnValue = returnValue.ReplaceI("hrFSEntry", "1");
            returnValue = returnValue.ReplaceI("hrFSTypes.", "9.");
            returnValue = returnValue.ReplaceI("hrFSOther", "1");
            returnValue = returnValue.ReplaceI("hrFSUnknown", "2");
            returnValue = returnValue.ReplaceI("hrFSBerkeleyFFS", "3");
            returnValue = returnValue.ReplaceI("hrFSSys5FS", "4");
            returnValue = returnValue.ReplaceI("hrFSFat", "5");
            returnValue = returnValue.ReplaceI("hrFSHPFS", "6");
            returnValue = returnValue.ReplaceI("hrFSHFS", "7");
            returnValue = returnValue.ReplaceI("hrFSMFS", "8");
            returnValue = returnValue.ReplaceI("hrFSNTFS", "9");
            returnValue = returnValue.ReplaceI("hrFSVNode", "10");
            returnValue = returnValue.ReplaceI("hrFSJournaled", "11");
            returnValue = returnValue.ReplaceI("hrFSiso9660", "12");
            returnValue = returnValue.ReplaceI("hrFSRockRidge", "13");
            returnValue = returnValue.ReplaceI("hrFSNFS", "14");
            returnValue = returnValue.ReplaceI("hrFSNetware", "15");
            returnValue = returnValue.ReplaceI("hrFSAFS", "16");
            returnValue = returnValue.ReplaceI("hrFSDFS", "17");
            returnValue = returnValue.ReplaceI("hrFSAppleshare", "18");
            returnValue = returnValue.ReplaceI("hrFSRFS", "19");
            returnValue = returnValue.ReplaceI("hrFSDGCFS", "20");
            returnValue = returnValue.ReplaceI("hrFSBFS", "21");
            returnValue = returnValue.ReplaceI("hrFSIndex", "1");
            returnValue = returnValue.ReplaceI("hrFSMountPoint", "2");
            returnValue = returnValue.ReplaceI("hrFSRemoteMountPoint", "3");
            returnValue = returnValue.ReplaceI("hrFSType", "4");
            returnValue = returnValue.ReplaceI("hrFSAccess", "5");
            returnValue = returnValue.ReplaceI("hrFSBootable", "6");
            returnValue = returnValue.ReplaceI("hrFSStorageIndex", "7");
            returnValue = returnValue.ReplaceI("hrFSLastFullBackupDate", "8");
            returnValue = returnValue.ReplaceI("hrFSLastPartialBackupDate", "9");
            // The software-run, run-performance and installed-software groups follow the same
            // layout: the group name with its dot first, then its member names.
            returnValue = returnValue.ReplaceI("hrSWRun.", "4.");
            returnValue = returnValue.ReplaceI("hrSWOSIndex", "1");
            returnValue = returnValue.ReplaceI("hrSWRunTable", "2");
            returnValue = returnValue.ReplaceI("hrSWRunEntry", "3");
            returnValue = returnValue.ReplaceI("hrSWRunIndex", "1");
            returnValue = returnValue.ReplaceI("hrSWRunName", "2");
            returnValue = returnValue.ReplaceI("hrSWRunID", "3");
            returnValue = returnValue.ReplaceI("hrSWRunPath", "4");
            returnValue = returnValue.ReplaceI("hrSWRunParameters", "5");
            returnValue = returnValue.ReplaceI("hrSWRunType", "6");
            returnValue = returnValue.ReplaceI("hrSWRunStatus", "7");
            returnValue = returnValue.ReplaceI("hrSWRunPerf.", "5.");
            returnValue = returnValue.ReplaceI("hrSWRunPerfTable", "1");
            returnValue = returnValue.ReplaceI("hrSWRunPerfEntry", "1");
            returnValue = returnValue.ReplaceI("hrSWRunPerfCPU", "1");
            returnValue = returnValue.ReplaceI("hrSWRunPerfMem", "2");
            returnValue = returnValue.ReplaceI("hrSWInstalled.", "6.");
            returnValue = returnValue.ReplaceI("hrSWInstalledLastChange", "1");
            returnValue = returnValue.ReplaceI("hrSWInstalledLastUpdateTime", "2");
            returnValue = returnValue.ReplaceI("hrSWInstalledTable", "3");
            returnValue = returnValue.ReplaceI("hrSWInstalledEntry", "1");
            returnValue = returnValue.ReplaceI("hrSWInstalledIndex", "1");
            returnValue = returnValue.ReplaceI("hrSWInstalledName", "2");
            returnValue = returnValue.ReplaceI("hrSWInstalledID", "3");
            returnValue = returnValue.ReplaceI("hrSWInstalledType", "4");
            returnValue = returnValue.ReplaceI("hrSWInstalledDate", "5");
            // Printer MIB section: a mid-string 'printmib' expands to the full base with a leading
            // dot, while a leading 'printmib.' was already expanded at the top.
            returnValue = returnValue.ReplaceI("printmib", ".1.3.6.1.2.1.43");
            // Example:
            // 'printmib.prtGeneral.prtGeneralTable.prtGeneralEntry.prtGeneralSerialNumber.1'
            // becomes '.1.3.6.1.2.1.43.5.1.1.17.1'. 'prtGeneral.' needs its dot to match, so it
            // leaves the longer prtGeneral names for the lines that follow.
            returnValue = returnValue.ReplaceI("prtGeneral.", "5.");
            returnValue = returnValue.ReplaceI("prtGeneralTable", "1");
            returnValue = returnValue.ReplaceI("prtGeneralEntry", "1");
            returnValue = returnValue.ReplaceI("prtGeneralConfigChanges", "1");
            returnValue = returnValue.ReplaceI("prtGeneralCurrentLocalization", "2");
            returnValue = returnValue.ReplaceI("prtGeneralReset", "3");
            returnValue = returnValue.ReplaceI("prtGeneralCurrentOperator.", "4.");
            returnValue = returnValue.ReplaceI("prtGeneralServicePerson.", "5.");
            returnValue = returnValue.ReplaceI("prtInputDefaultIndex", "6");
            returnValue = returnValue.ReplaceI("prtOutputDefaultIndex", "7");
            returnValue = returnValue.ReplaceI("prtMarkerDefaultIndex", "8");
            returnValue = returnValue.ReplaceI("prtMediaPathDefaultIndex", "9");
            returnValue = returnValue.ReplaceI("prtConsoleLocalization", "10");
            returnValue = returnValue.ReplaceI("prtConsoleNumberOfDisplayLines", "11");
            returnValue = returnValue.ReplaceI("prtConsoleNumberOfDisplayChars", "12");
            returnValue = returnValue.ReplaceI("prtConsoleDisable", "13");
            returnValue = returnValue.ReplaceI("prtGeneralPrinterName", "16");
            returnValue = returnValue.ReplaceI("prtGeneralSerialNumber", "17");
            returnValue = returnValue.ReplaceI("prtCover.", "6.");
            returnValue = returnValue.ReplaceI("prtCoverTable", "1");
            returnValue = returnValue.ReplaceI("prtCoverEntry", "1");
            returnValue = returnValue.ReplaceI("prtCoverIndex", "1");
            returnValue = returnValue.ReplaceI("prtCoverDescription", "2");
            returnValue = returnValue.ReplaceI("prtCoverStatus", "3");
            returnValue = returnValue.ReplaceI("prtLocalization.", "7.");
            returnValue = returnValue.ReplaceI("prtLocalizationTable", "1");
            returnValue = returnValue.ReplaceI("prtLocalizationEntry", "1");
            returnValue = returnValue.ReplaceI("prtLocalizationIndex", "1");
            returnValue = returnValue.ReplaceI("prtLocalizationLanguage", "2");
            returnValue = returnValue.ReplaceI("prtLocalizationCountry", "3");
            returnValue = returnValue.ReplaceI("prtLocalizationCharacterSet", "4");
            returnValue = returnValue.ReplaceI("prtStorageRefTable", "2");
            returnValue = returnValue.ReplaceI("prtStorageRefEntry", "1");
            returnValue = returnValue.ReplaceI("prtStorageRefSeqNumber", "1");
            returnValue = returnValue.ReplaceI("prtStorageRefIndex", "2");
            returnValue = returnValue.ReplaceI("prtDeviceRefTable", "3");
            returnValue = returnValue.ReplaceI("prtDeviceRefEntry", "1");
            returnValue = returnValue.ReplaceI("prtDeviceRefSeqNumber", "1");
            returnValue = returnValue.ReplaceI("prtDeviceRefIndex", "2");
            // The input table lists its group, table and entry names, then the column names in the
            // order of their numbers.
            returnValue = returnValue.ReplaceI("prtInput.", "8.");
            returnValue = returnValue.ReplaceI("prtInputTable", "2");
            returnValue = returnValue.ReplaceI("prtInputEntry", "1");
            returnValue = returnValue.ReplaceI("prtInputIndex", "1");
            returnValue = returnValue.ReplaceI("prtInputType", "2");
            returnValue = returnValue.ReplaceI("prtInputDimUnit", "3");
            returnValue = returnValue.ReplaceI("prtInputMediaDimFeedDirDeclared", "4");
            returnValue = returnValue.ReplaceI("prtInputMediaDimXFeedDirDeclared", "5");
            returnValue = returnValue.ReplaceI("prtInputMediaDimFeedDirChosen", "6");
            returnValue = returnValue.ReplaceI("prtInputMediaDimXFeedDirChosen", "7");
            returnValue = returnValue.ReplaceI("prtInputCapacityUnit", "8");
            returnValue = returnValue.ReplaceI("prtInputMaxCapacity", "9");
            returnValue = returnValue.ReplaceI("prtInputCurrentLevel", "10");
            returnValue = returnValue.ReplaceI("prtInputStatus", "11");
            returnValue = returnValue.ReplaceI("prtInputMediaName", "12");
            returnValue = returnValue.ReplaceI("prtInputName", "13");
            returnValue = returnValue.ReplaceI("prtInputVendorName", "14");
            returnValue = returnValue.ReplaceI("prtInputModel", "15");
            returnValue = returnValue.ReplaceI("prtInputVersion", "16");
            returnValue = returnValue.ReplaceI("prtInputSerialNumber", "17");
            returnValue = returnValue.ReplaceI("prtInputDescription", "18");
            returnValue = returnValue.ReplaceI("prtInputSecurity", "19");
            returnValue = returnValue.ReplaceI("prtInputMediaWeight", "20");
            returnValue = returnValue.ReplaceI("prtInputMediaType", "21");
            returnValue = returnValue.ReplaceI("prtInputMediaColor", "22");
            returnValue = returnValue.ReplaceI("prtInputMediaFormParts", "23");
            // The output table follows the same layout as the input table. Its delivery
            // orientation and stacking order columns are the ones getOutputTrayLevels reads.
            returnValue = returnValue.ReplaceI("prtOutput.", "9.");
            returnValue = returnValue.ReplaceI("prtOutputTable", "2");
            returnValue = returnValue.ReplaceI("prtOutputEntry", "1");
            returnValue = returnValue.ReplaceI("prtOutputIndex", "1");
            returnValue = returnValue.ReplaceI("prtOutputType", "2");
            returnValue = returnValue.ReplaceI("prtOutputCapacityUnit", "3");
            returnValue = returnValue.ReplaceI("prtOutputMaxCapacity", "4");
            returnValue = returnValue.ReplaceI("prtOutputRemainingCapacity", "5");
            returnValue = returnValue.ReplaceI("prtOutputStatus", "6");
            returnValue = returnValue.ReplaceI("prtOutputName", "7");
            returnValue = returnValue.ReplaceI("prtOutputVendorName", "8");
            returnValue = returnValue.ReplaceI("prtOutputModel", "9");
            returnValue = returnValue.ReplaceI("prtOutputVersion", "10");
            returnValue = returnValue.ReplaceI("prtOutputSerialNumber", "11");
            returnValue = returnValue.ReplaceI("prtOutputDescription", "12");
            returnValue = returnValue.ReplaceI("prtOutputSecurity", "13");
            returnValue = returnValue.ReplaceI("prtOutputDimUnit", "14");
            returnValue = returnValue.ReplaceI("prtOutputMaxDimFeedDir", "15");
            returnValue = returnValue.ReplaceI("prtOutputMaxDimXFeedDir", "16");
            returnValue = returnValue.ReplaceI("prtOutputMinDimFeedDir", "17");
            returnValue = returnValue.ReplaceI("prtOutputMinDimXFeedDir", "18");
            returnValue = returnValue.ReplaceI("prtOutputStackingOrder", "19");
            returnValue = returnValue.ReplaceI("prtOutputPageDeliveryOrientation", "20");
            returnValue = returnValue.ReplaceI("prtOutputBursting", "21");
            returnValue = returnValue.ReplaceI("prtOutputDecollating", "22");
            returnValue = returnValue.ReplaceI("prtOutputPageCollated", "23");
            returnValue = returnValue.ReplaceI("prtOutputOffsetStacking", "24");
            // The group name needs its trailing dot, so 'prtMarker.' does not touch
            // prtMarkerSupplies or prtMarkerColorant, whose own group lines come later.
            returnValue = returnValue.ReplaceI("prtMarker.", "10.");
            returnValue = returnValue.ReplaceI("prtMarkerTable", "2");
            returnValue = returnValue.ReplaceI("prtMarkerEntry", "1");
            returnValue = returnValue.ReplaceI("prtMarkerIndex", "1");
            returnValue = returnValue.ReplaceI("prtMarkerMarkTech", "2");
            returnValue = returnValue.ReplaceI("prtMarkerCounterUnit", "3");
            returnValue = returnValue.ReplaceI("prtMarkerLifeCount", "4");
            returnValue = returnValue.ReplaceI("prtMarkerPowerOnCount", "5");
            returnValue = returnValue.ReplaceI("prtMarkerProcessColorants", "6");
            returnValue = returnValue.ReplaceI("prtMarkerSpotColorants", "7");
            returnValue = returnValue.ReplaceI("prtMarkerAddressabilityUnit", "8");
            returnValue = returnValue.ReplaceI("prtMarkerAddressabilityFeedDir", "9");
            returnValue = returnValue.ReplaceI("prtMarkerAddressabilityXFeedDir", "10");
            returnValue = returnValue.ReplaceI("prtMarkerNorthMargin", "11");
            returnValue = returnValue.ReplaceI("prtMarkerSouthMargin", "12");
            returnValue = returnValue.ReplaceI("prtMarkerWestMargin", "13");
            returnValue = returnValue.ReplaceI("prtMarkerEastMargin", "14");
            returnValue = returnValue.ReplaceI("prtMarkerStatus", "15");
            // Example:
            // 'printmib.prtMarkerSupplies.prtMarkerSuppliesTable.prtMarkerSuppliesEntry.prtMarkerSuppliesLevel.1.2'
            // becomes '.1.3.6.1.2.1.43.11.1.1.9.1.2'.
            returnValue = returnValue.ReplaceI("prtMarkerSupplies.", "11.");
            returnValue = returnValue.ReplaceI("prtMarkerSuppliesTable", "1");
            returnValue = returnValue.ReplaceI("prtMarkerSuppliesEntry", "1");
            returnValue = returnValue.ReplaceI("prtMarkerSuppliesIndex", "1");
            returnValue = returnValue.ReplaceI("prtMarkerSuppliesMarkerIndex", "2");
            returnValue = returnValue.ReplaceI("prtMarkerSuppliesColorantIndex", "3");
            returnValue = returnValue.ReplaceI("prtMarkerSuppliesClass", "4");
            returnValue = returnValue.ReplaceI("prtMarkerSuppliesType", "5");
            returnValue = returnValue.ReplaceI("prtMarkerSuppliesDescription", "6");
            returnValue = returnValue.ReplaceI("prtMarkerSuppliesSupplyUnit", "7");
            returnValue = returnValue.ReplaceI("prtMarkerSuppliesMaxCapacity", "8");
            returnValue = returnValue.ReplaceI("prtMarkerSuppliesLevel", "9");
            returnValue = returnValue.ReplaceI("prtMarkerColorant.", "12.");
            returnValue = returnValue.ReplaceI("prtMarkerColorantTable", "1");
            returnValue = returnValue.ReplaceI("prtMarkerColorantEntry", "1");
            returnValue = returnValue.ReplaceI("prtMarkerColorantIndex", "1");
            returnValue = returnValue.ReplaceI("prtMarkerColorantMarkerIndex", "2");
            returnValue = returnValue.ReplaceI("prtMarkerColorantRole", "3");
            returnValue = returnValue.ReplaceI("prtMarkerColorantValue", "4");
            returnValue = returnValue.ReplaceI("prtMarkerColorantTonality", "5");
            // The media path, channel, interpreter and console groups each use a group name ending
            // in a dot, followed by their table, entry and column names.
            returnValue = returnValue.ReplaceI("prtMediaPath.", "13.");
            returnValue = returnValue.ReplaceI("prtMediaPathTable", "4");
            returnValue = returnValue.ReplaceI("prtMediaPathEntry", "1");
            returnValue = returnValue.ReplaceI("prtMediaPathIndex", "1");
            returnValue = returnValue.ReplaceI("prtMediaPathMaxSpeedPrintUnit", "2");
            returnValue = returnValue.ReplaceI("prtMediaPathMediaSizeUnit", "3");
            returnValue = returnValue.ReplaceI("prtMediaPathMaxSpeed", "4");
            returnValue = returnValue.ReplaceI("prtMediaPathMaxMediaFeedDir", "5");
            returnValue = returnValue.ReplaceI("prtMediaPathMaxMediaXFeedDir", "6");
            returnValue = returnValue.ReplaceI("prtMediaPathMinMediaFeedDir", "7");
            returnValue = returnValue.ReplaceI("prtMediaPathMinMediaXFeedDir", "8");
            returnValue = returnValue.ReplaceI("prtMediaPathType", "9");
            returnValue = returnValue.ReplaceI("prtMediaPathDescription", "10");
            returnValue = returnValue.ReplaceI("prtMediaPathStatus", "11");
            returnValue = returnValue.ReplaceI("prtChannel.", "14.");
            returnValue = returnValue.ReplaceI("prtChannelTable", "1");
            returnValue = returnValue.ReplaceI("prtChannelEntry", "1");
            returnValue = returnValue.ReplaceI("prtChannelIndex", "1");
            returnValue = returnValue.ReplaceI("prtChannelType", "2");
            returnValue = returnValue.ReplaceI("prtChannelProtocolVersion", "3");
            returnValue = returnValue.ReplaceI("prtChannelCurrentJobCntlLangIndex", "4");
            returnValue = returnValue.ReplaceI("prtChannelDefaultPageDescLangIndex", "5");
            returnValue = returnValue.ReplaceI("prtChannelState", "6");
            returnValue = returnValue.ReplaceI("prtChannelIfIndex", "7");
            returnValue = returnValue.ReplaceI("prtChannelStatus", "8");
            returnValue = returnValue.ReplaceI("prtInterpreter.", "15.");
            returnValue = returnValue.ReplaceI("prtInterpreterTable", "1");
            returnValue = returnValue.ReplaceI("prtInterpreterEntry", "1");
            returnValue = returnValue.ReplaceI("prtInterpreterIndex", "1");
            returnValue = returnValue.ReplaceI("prtInterpreterLangFamily", "2");
            returnValue = returnValue.ReplaceI("prtInterpreterLangLevel", "3");
            returnValue = returnValue.ReplaceI("prtInterpreterLangVersion", "4");
            returnValue = returnValue.ReplaceI("prtInterpreterDescription", "5");
            returnValue = returnValue.ReplaceI("prtInterpreterVersion", "6");
            returnValue = returnValue.ReplaceI("prtInterpreterDefaultOrientation", "7");
            returnValue = returnValue.ReplaceI("prtInterpreterFeedAddressability", "8");
            returnValue = returnValue.ReplaceI("prtInterpreterXFeedAddressability", "9");
            returnValue = returnValue.ReplaceI("prtInterpreterDefaultCharSetIn", "10");
            returnValue = returnValue.ReplaceI("prtInterpreterDefaultCharSetOut", "11");
            returnValue = returnValue.ReplaceI("prtInterpreterTwoWay", "12");
            returnValue = returnValue.ReplaceI("prtConsoleDisplayBuffer.", "16.");
            returnValue = returnValue.ReplaceI("prtConsoleDisplayBufferTable", "5");
            returnValue = returnValue.ReplaceI("prtConsoleDisplayBufferEntry", "1");
            returnValue = returnValue.ReplaceI("prtConsoleDisplayBufferIndex", "1");
            returnValue = returnValue.ReplaceI("prtConsoleDisplayBufferText", "2");
            returnValue = returnValue.ReplaceI("prtConsoleLights.", "17.");
            returnValue = returnValue.ReplaceI("prtConsoleLightTable", "6");
            returnValue = returnValue.ReplaceI("prtConsoleLightEntry", "1");
            returnValue = returnValue.ReplaceI("prtConsoleLightIndex", "1");
            returnValue = returnValue.ReplaceI("prtConsoleOnTime", "2");
            returnValue = returnValue.ReplaceI("prtConsoleOffTime", "3");
            returnValue = returnValue.ReplaceI("prtConsoleColor", "4");
            returnValue = returnValue.ReplaceI("prtConsoleDescription", "5");
            // Longer names come before the names they begin with: prtAlertTableGroup before
            // prtAlertTable, prtAlertGroupIndex before prtAlertGroup, and prtAlertTimeGroup before
            // prtAlertTime. Reversing any pair would leave a suffix such as 'Index' attached to a
            // number.
            returnValue = returnValue.ReplaceI("prtAlert.", "18.");
            returnValue = returnValue.ReplaceI("prtAlertTableGroup", "17");
            returnValue = returnValue.ReplaceI("prtAlertTable", "1");
            returnValue = returnValue.ReplaceI("prtAlertEntry", "1");
            returnValue = returnValue.ReplaceI("prtAlertIndex", "1");
            returnValue = returnValue.ReplaceI("prtAlertSeverityLevel", "2");
            returnValue = returnValue.ReplaceI("prtAlertTrainingLevel", "3");
            returnValue = returnValue.ReplaceI("prtAlertGroupIndex", "5");
            returnValue = returnValue.ReplaceI("prtAlertGroup", "4");
            returnValue = returnValue.ReplaceI("prtAlertLocation", "6");
            returnValue = returnValue.ReplaceI("prtAlertCode", "7");
            returnValue = returnValue.ReplaceI("prtAlertDescription", "8");
            returnValue = returnValue.ReplaceI("prtAlertTimeGroup", "18");
            returnValue = returnValue.ReplaceI("prtAlertTime", "9");
            returnValue = returnValue.ReplaceI("prtAlertAllEvents", "19");
            // printerV2AlertPrefix is listed before printerV2Alert for the same prefix reason.
            returnValue = returnValue.ReplaceI("printerV1Alert", "2");
            returnValue = returnValue.ReplaceI("printerV2AlertPrefix", "0");
            returnValue = returnValue.ReplaceI("printerV2Alert", "1");
            // The conformance and group names close the printer section.
            returnValue = returnValue.ReplaceI("prtMIBConformance.", "2.");
            returnValue = returnValue.ReplaceI("prtMIBCompliance", "1");
            returnValue = returnValue.ReplaceI("prtMIBGroups", "2");
            returnValue = returnValue.ReplaceI("prtGeneralGroup", "1");
            returnValue = returnValue.ReplaceI("prtResponsiblePartyGroup", "2");
            returnValue = returnValue.ReplaceI("prtInputGroup", "3");
            returnValue = returnValue.ReplaceI("prtExtendedInputGroup", "4");
            returnValue = returnValue.ReplaceI("prtInputMediaGroup", "5");
            returnValue = returnValue.ReplaceI("prtOutputGroup", "6");
            returnValue = returnValue.ReplaceI("prtExtendedOutputGroup", "7");
            returnValue = returnValue.ReplaceI("prtOutputDimensionsGroup", "8");
            returnValue = returnValue.ReplaceI("prtOutputFeaturesGroup", "9");
            returnValue = returnValue.ReplaceI("prtMarkerGroup", "10");
            returnValue = returnValue.ReplaceI("prtMarkerSuppliesGroup", "11");
            returnValue = returnValue.ReplaceI("prtMarkerColorantGroup", "12");
            returnValue = returnValue.ReplaceI("prtMediaPathGroup", "13");
            returnValue = returnValue.ReplaceI("prtChannelGroup", "14");
            returnValue = returnValue.ReplaceI("prtInterpreterGroup", "15");
            returnValue = returnValue.ReplaceI("prtConsoleGroup", "16");
            // A mid-string 'interfaces.' expands to the full base with a leading dot, while a
            // leading 'interfaces.' was already handled at the top.
            returnValue = returnValue.ReplaceI("interfaces.", ".1.3.6.1.2.1.2.");
            returnValue = returnValue.ReplaceI("ifExtensions", "6");
            returnValue = returnValue.ReplaceI("ifExtnsTable", "1");
            returnValue = returnValue.ReplaceI("ifExtnsEntry", "1");
            returnValue = returnValue.ReplaceI("ifExtnsIfIndex", "1");
            returnValue = returnValue.ReplaceI("ifExtnsChipSet", "2");
            returnValue = returnValue.ReplaceI("ifExtnsRevWare", "3");
            returnValue = returnValue.ReplaceI("ifExtnsMulticastsTransmittedOks", "4");
            returnValue = returnValue.ReplaceI("ifExtnsBroadcastsTransmittedOks", "5");
            returnValue = returnValue.ReplaceI("ifExtnsMulticastsReceivedOks", "6");
            returnValue = returnValue.ReplaceI("ifExtnsBroadcastsReceivedOks", "7");
            returnValue = returnValue.ReplaceI("ifExtnsPromiscuous", "8");
            returnValue = returnValue.ReplaceI("ifExtnsTestTable", "2");
            returnValue = returnValue.ReplaceI("ifExtnsTestEntry", "1");
            returnValue = returnValue.ReplaceI("ifExtnsTestIfIndex", "1");
            returnValue = returnValue.ReplaceI("ifExtnsTestCommunity", "2");
            returnValue = returnValue.ReplaceI("ifExtnsTestRequestId", "3");
            returnValue = returnValue.ReplaceI("ifExtnsTestType", "4");
            returnValue = returnValue.ReplaceI("ifExtnsTestResult", "5");
            returnValue = returnValue.ReplaceI("ifExtnsTestCode", "6");
            returnValue = returnValue.ReplaceI("wellKnownTests", "4");
            returnValue = returnValue.ReplaceI("testFullDuplexLoopBack", "1");
            returnValue = returnValue.ReplaceI("ifExtnsRcvAddrTable", "3");
            returnValue = returnValue.ReplaceI("ifExtnsRcvAddrEntry", "1");
            returnValue = returnValue.ReplaceI("ifExtnsRcvAddrIfIndex", "1");
            returnValue = returnValue.ReplaceI("ifExtnsRcvAddress", "2");
            returnValue = returnValue.ReplaceI("ifExtnsRcvAddrStatus", "3");
            // Example: 'interfaces.ifTable.ifEntry.ifDescr.1' becomes '.1.3.6.1.2.1.2.2.1.2.1'.
            returnValue = returnValue.ReplaceI("ifTable", "2");
            returnValue = returnValue.ReplaceI("ifEntry", "1");
            returnValue = returnValue.ReplaceI("ifIndex", "1");
            returnValue = returnValue.ReplaceI("ifDescr", "2");
            returnValue = returnValue.ReplaceI("ifType", "3");
            returnValue = returnValue.ReplaceI("ifMtu", "4");
            returnValue = returnValue.ReplaceI("ifSpeed", "5");
            returnValue = returnValue.ReplaceI("ifPhysAddress", "6");
            returnValue = returnValue.ReplaceI("ifAdminStatus", "7");
            returnValue = returnValue.ReplaceI("ifOperStatus", "8");
            returnValue = returnValue.ReplaceI("ifLastCange", "9");
            returnValue = returnValue.ReplaceI("iflnOctets", "10");
            returnValue = returnValue.ReplaceI("iflnUcastPkts", "11");
            returnValue = returnValue.ReplaceI("iflnNU", "");

            // Every return value starts with a dot. A name that appears in none of the lines above
            // is left as written, so an unknown symbolic name reaches the command text
            // unconverted.
            if (!returnValue.StartsWith("."))
            {
                returnValue = "." + returnValue;
            }
            return returnValue;
        }

        /// <summary>
        /// A fixed set of toner type codes that getSupplies treats as colour supplies. The static
        /// constructor fills the array once, and no code shown changes it afterwards.
        /// </summary>
        private static class coloredTonerSet
        {
            static int[] values;
            static coloredTonerSet()
            {
                // Adding a type code here makes getSupplies request a colour name for supplies of
                // that type and mark them as colorants.
                ObjectRequest.coloredTonerSet.values = new int[] { 3, 5, 6, 7, 12, 13, 21 };
            }

            /// <summary>
            /// A linear scan that returns true on the first matching entry and false for any value
            /// not in the array.
            /// </summary>
            public static bool contains(int val)
            {
                bool returnValue = false;
                foreach (int i in values)
                {
                    if (i == val)
                    {
                        returnValue = true;
                        break;
                    }
                }
                return returnValue;
            }
        }
    }
#pragma warning restore CS1591
}
