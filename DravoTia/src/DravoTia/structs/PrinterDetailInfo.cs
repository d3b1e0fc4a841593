/*
 * Extends PrinterInfo with the full state of one printer (identity, status flags, display lines,
 * counters, supplies, trays, alerts and update timestamps) and writes it as XML, optionally
 * encrypted and Base64-encoded. Model definition objects are kept out of serialization. getQueue
 * opens the printer's queue on the local print server, and the small helpers search supplies and
 * combine the activity flags. Serialization holds the inherited printerLock for reading while it
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;

using DravoTia.server;
using DravoTia.definition;


namespace DravoTia.structs
{
    [System.SerializableAttribute()]
    [XmlRoot(Namespace = "", ElementName = "printerDetailInfo")]
    public class PrinterDetailInfo: PrinterInfo
    {
        /// <summary>
        /// NonSerialized and XmlIgnore exclude these definition objects from binary and XML
        /// serialization, so they are null on any instance built by a deserializer.
        /// </summary>
        [NonSerialized, XmlIgnore]
        public ModelDefinition definition;
        [NonSerialized, XmlIgnore]
        public ModelDefinitionOid oidDefinition;
        [NonSerialized, XmlIgnore]
        public DefaultDefinitionOid oidDefault;

        public int technologieType = Globals.unset;
        public int counterUnitType = Globals.unset;

        public long powerOnCount = 0;
        public int numberOfProcessColors = 1;
        public int numberOfSpotColors = 0;
        public string firmware;
        public string serialNo;
        public string macAddress;
        public long memory;

        public int statusCode = 0;
        public int statusCode2 = 0;

        public string comment = "";

        public int numberOfDisplayLines = 0;
        public int numberOfDisplayChars = 0;

        public string displayLine1;
        public string displayLine2;
        public string displayLine3;
        public string displayLine4;

        /// <summary>
        /// Zero ticks (DateTime.MinValue), so any real update time compares later.
        /// </summary>
        public DateTime lastDeviceStatusUpdate = new DateTime(0);
        public DateTime lastCounterUpdate = new DateTime(0);
        public DateTime lastTonerUpdate = new DateTime(0);
        public DateTime lastTonerLevelUpdate = new DateTime(0);
        public DateTime lastConsoleUpdate = new DateTime(0);
        public DateTime lastInputTrayLevelUpdate = new DateTime(0);
        public DateTime lastOutputTrayLevelUpdate = new DateTime(0);

        public bool isIOActive = false;
        public bool isProcessing = false;
        public bool isPrinting = false;
        public bool isBusy = false;
        public bool isOnline = false;
        public bool isTonerEmpty = false;
        public bool isTonerLow = false;
        public bool isPaperJam = false;
        public bool isOutOfPaper = false;
        public bool isDoorOpened = false;
        public bool isInError = false;

        [XmlElement("counter")]
        public Counter counter = new Counter();

        /// <summary>
        /// XmlElement without a wrapper writes each list item as a repeated sibling element with
        /// the given name; for example, three supplies become three supplies elements.
        /// </summary>
        [XmlElement("supplies")]
        public List<Supply> supplies = new List<Supply>();

        [XmlElement("inputTrays")]
        public List<InputTray> inputTrays = new List<InputTray>();

        [XmlElement("outputTrays")]
        public List<OutputTray> outputTrays = new List<OutputTray>();

        [XmlElement("alerts")]
        public List<Alert> alerts = new List<Alert>();

        public string detectedOidFile = null;
        public string detectedDefinitionFile = null;
        public string detectedSuppliesFile = null;

        /// <summary>
        /// Builds a detail record from an existing PrinterInfo through the base constructor; the
        /// detail fields keep their initializer defaults.
        /// </summary>
        public PrinterDetailInfo(PrinterInfo info) : base(info)
        {
          
        }

        /// <summary>
        /// Linear scan that returns the first supply whose tonerColor equals color, or null if none
        /// matches.
        /// </summary>
        public Supply getSupplyByColor(int color)
        {
            foreach (Supply supply in this.supplies)
            {
                if (supply.tonerColor == color)
                {
                    return supply;
                }
            }
            return null;
        }

        /// <summary>
        /// Starts from 0, so an empty list or one with only non-positive indices yields 0; with
        /// tonerIndex values 1, 3 and 2 the result is 3.
        /// </summary>
        public int getSupplyMaxIndex()
        {
            int max = 0;
            foreach (Supply supply in this.supplies)
            {
                if (supply.tonerIndex > max)
                {
                    max = supply.tonerIndex;
                }
            }
            return max;
        }

        /// <summary>
        /// Parameterless constructor used by XmlSerializer.
        /// </summary>
        public PrinterDetailInfo()
        {
        }

        /// <summary>
        /// True when any of the four activity flags is set; isOnline and the error flags do not
        /// affect the result.
        /// </summary>
        public Boolean inUse()
        {
            return isBusy || isIOActive || isProcessing || isPrinting;
        }

        /// <summary>
        /// Opens the printer on the local print server with administrate access, or returns null
        /// after logging if opening fails.
        /// </summary>
        public PrintQueue getQueue()
        {
            PrintQueue  retVal = null;
            try
            {
                PrintServer printServer = new PrintServer();
                if (printServer != null)
                {
                    // When no queue name is stored, printerName is used and written back into
                    // printerQueueName, so later calls reuse it.
                    if (String.IsNullOrEmpty(this.printerQueueName))
                        this.printerQueueName = this.printerName;
                    retVal = new PrintQueue(printServer, this.printerQueueName, PrintSystemDesiredAccess.AdministratePrinter);
                }
            }
            catch (System.Exception ex)
            {
                ServiceConfig.logger.LogError("Fehler beim öffnen der Queue für Drucker: "+this.printerName, ex);
                ServiceConfig.logger.LogDebug("printerQueueName: " + this.printerQueueName);
                ServiceConfig.logger.LogDebug("printerName: " + this.printerName);
            }
            return retVal;
        }


        /// <summary>
        /// With crypt false the XML goes straight to stream; with crypt true it is written through
        /// a crypto stream into memory and then appended to stream as one Base64 string.
        /// </summary>
        public void toStream(StreamWriter stream,Boolean crypt)
        {
            XmlWriter writer = null;
            CryptoStream crypto = null;

            MemoryStream memstream = new MemoryStream();

            try
            {
                XmlSerializer xml = new XmlSerializer(this.GetType());
                XmlWriterSettings xmlSettings = new XmlWriterSettings();
                xmlSettings.Indent = true;
                xmlSettings.CheckCharacters = false;
                // Keeps stream, or the crypto stream, open when the writer closes.
                xmlSettings.CloseOutput = false;
                if (crypt)
                {
                    crypto = Cryptographics.getCryptStream(memstream);
                    writer = XmlWriter.Create(crypto, xmlSettings);
                }
                else
                {
                    writer = XmlWriter.Create(stream, xmlSettings);
                }
                // Taken only after the writers are set up; the finally checks IsReadLockHeld, so a
                // failure before this point does not try to release a lock that was never taken.
                this.printerLock.EnterReadLock();
                xml.Serialize(writer, this);
                if (crypto != null)
                {
                    // FlushFinalBlock writes the last padded block into memstream; without it the
                    // Base64 output would lack the final bytes.
                    crypto.FlushFinalBlock();
                    string cryptbase64 = Convert.ToBase64String(memstream.ToArray());
                    stream.Write(cryptbase64);
                }
                
            }
            catch (System.Exception ex)
            {
                ServiceConfig.logger.LogError("Fehler beim Serialisieren von PrinterDetailInfo", ex);
            }
            finally
            {
                if (this.printerLock.IsReadLockHeld) this.printerLock.ExitReadLock();

                if (writer != null)
                {
                    writer.Close();
                }

                if (crypto != null)
                {
                    crypto.Close();
                }

                if (memstream != null)
                {
                    memstream.Close();
                }
            }
        }
    }
}
