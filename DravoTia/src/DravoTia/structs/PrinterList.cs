/*
 * Keeps the set of USB printers and persists it as XML, either plain or AES-encrypted through
 * Cryptographics. load reads a file, falls back from plain reading to decryption on failure, and
 * then merges matching configuration entries into each printer. save writes a file, and toStream
 * writes to a text writer, Base64-encoding the ciphertext when encrypting. The lookups, save and
 * toStream hold listLock's read lock, and toStream also holds each printer's read lock so no
 * printer changes during serialization.
 */
using DravoTia.printer;
using DravoTia.server;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace DravoTia.structs
{
    [Serializable]
    [XmlRoot(ElementName = "localAgentPrinters", Namespace = "")]
    [DefaultProperty("list")]
    public class PrinterList
    {
        /// <summary>
        /// With no wrapper element, each printer is written as a printerDetailInfo element directly
        /// under the localAgentPrinters root.
        /// </summary>
        [XmlElement(ElementName = "printerDetailInfo")]
        public List<USBPrinter> list = new List<USBPrinter>();

        /// <summary>
        /// Runtime-only; excluded from XML and recreated by this initializer when the serializer
        /// constructs the object.
        /// </summary>
        [XmlIgnore]
        public ReaderWriterLockSlim listLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Returns null when the file cannot be read or parsed either way. With crypt false, any
        /// exception triggers a second attempt with crypt true, so both plain and encrypted files
        /// load. With crypt true, the error is logged and there is no further retry.
        /// </summary>
        public static PrinterList load(String filename, bool crypt, PrinterConfigList printersConfig)
        {
            FileStream fs = null;
            XmlReader xmlReader = null;
            CryptoStream cs = null;
            PrinterList printerlist = null;
            try
            {
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);

                var settings = new XmlReaderSettings();
                // Lets the reader accept characters outside the XML character range, matching save
                // and toStream, which write with the same setting.
                settings.CheckCharacters = false;

                if (crypt)
                {
                    cs = Cryptographics.getDecryptStream(fs);
                    xmlReader = XmlReader.Create(cs, settings);
                }
                else
                {
                    xmlReader = XmlReader.Create(fs, settings);
                }
                XmlSerializer serializer = new XmlSerializer(typeof(PrinterList));
                printerlist = (PrinterList)serializer.Deserialize(xmlReader);
            }
            catch (Exception ex)
            {
                if (crypt == false)
                {
                    // The nested call opens the file again before this call's finally closes it.
                    // Both opens use read access with the default read sharing, so the second one
                    // succeeds.
                    return load(filename, true, printersConfig);
                }
                else
                {
                    ServiceConfig.logger.LogError("Fehler beim Deserialisieren von PrinterList", ex);
                }
            }
            finally
            {
                if (xmlReader != null) xmlReader.Close();
                if (cs != null) cs.Close();
                if (fs != null) fs.Close();
            }

            // Example: a loaded printer whose devicePath has a configuration entry takes its
            // location, rates, definition files and managed flag from that entry. If the lookup
            // returns null, setInfo leaves the printer as loaded.
            if (printersConfig != null && printerlist != null)
            {
                foreach (USBPrinter printer in printerlist)
                {
                    PrinterInfo configPrinter = printersConfig.getByDevicePath(printer.devicePath);
                    printer.setInfo(configPrinter);
                }
            }

            return printerlist;
        }

        /// <summary>
        /// Lets foreach iterate a PrinterList directly. It takes no lock, and changing list during
        /// enumeration makes the enumerator throw InvalidOperationException.
        /// </summary>
        public List<USBPrinter>.Enumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }

        /// <summary>
        /// Appends without taking listLock.
        /// </summary>
        public void Add(USBPrinter printer)
        {
            list.Add(printer);
        }

        /// <summary>
        /// Returns false when the printer is not in the list.
        /// </summary>
        public bool Remove(USBPrinter printer)
        {
            return list.Remove(printer);
        }

        public int Count
        {
            get { return list.Count; }
        }

        public void save(String filename, bool crypt)
        {
            FileStream fs = null;
            XmlWriter xmlWriter = null;
            CryptoStream cs = null;
            try
            {
                listLock.EnterReadLock();

                // FileMode.Create overwrites any existing file.
                fs = new FileStream(filename, FileMode.Create, FileAccess.Write);

                XmlSerializer serializer = new XmlSerializer(this.GetType());
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.CheckCharacters = false;

                if (crypt)
                {
                    cs = Cryptographics.getCryptStream(fs);
                    xmlWriter = XmlWriter.Create(cs, settings);
                }
                else
                {
                    xmlWriter = XmlWriter.Create(fs, settings);
                }
                serializer.Serialize(xmlWriter, this);
                // Writes the final padded block; without it the last bytes are missing and the
                // file cannot be decrypted.
                if (cs != null) cs.FlushFinalBlock();
            }
            catch (Exception ex)
            {
                ServiceConfig.logger.LogError("Fehler beim Serialisieren von PrinterList", ex);
            }
            finally
            {
                listLock.ExitReadLock();
                // Closed in order writer, crypto stream, file, so buffered data passes down each
                // layer before the layer beneath it closes.
                if (xmlWriter != null) xmlWriter.Close();
                if (cs != null) cs.Close();
                if (fs != null) fs.Close();
            }
        }

        /// <summary>
        /// Linear scan, under the read lock, for the first printer whose devicePath is exactly
        /// equal. Returning from inside the loop still releases the lock through finally; returns
        /// null when nothing matches.
        /// </summary>
        public USBPrinter getByDevicePath(string devicePath)
        {
            try
            {
                listLock.EnterReadLock();

                foreach (USBPrinter printer in this)
                {
                    if (printer.devicePath == devicePath)
                    {
                        return printer;
                    }
                }
            }
            finally
            {
                listLock.ExitReadLock();
            }

            return null;
        }

        /// <summary>
        /// Same scan as getByDevicePath, matching deviceInstanceID instead.
        /// </summary>
        public USBPrinter getByDeviceInstanceID(string deviceInstanceID)
        {
            try
            {
                listLock.EnterReadLock();

                foreach (USBPrinter printer in this)
                {
                    if (printer.deviceInstanceID == deviceInstanceID)
                    {
                        return printer;
                    }
                }
            }
            finally
            {
                listLock.ExitReadLock();
            }

            return null;
        }

        /// <summary>
        /// With crypt true, the XML goes through the cipher into a memory buffer and only Base64
        /// text reaches stream. With crypt false, the XML is written to stream directly. stream
        /// itself is left open, because XmlWriter does not close its output by default.
        /// </summary>
        public void toStream(StreamWriter stream, bool crypt)
        {
            XmlWriter xmlWriter = null;
            CryptoStream cs = null;
            MemoryStream ms = new MemoryStream();
            try
            {
                listLock.EnterReadLock();

                XmlSerializer serializer = new XmlSerializer(this.GetType());
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.CheckCharacters = false;

                if (crypt)
                {
                    cs = Cryptographics.getCryptStream(ms);
                    xmlWriter = XmlWriter.Create(cs, settings);
                }
                else
                {
                    xmlWriter = XmlWriter.Create(stream, settings);
                }
                // Printer read locks are taken after the list lock, so every printer stays
                // unchanged while the whole list is serialized.
                foreach (USBPrinter printer in this)
                {
                    printer.printerLock.EnterReadLock();
                }
                serializer.Serialize(xmlWriter, this);
                if (cs != null)
                {
                    cs.FlushFinalBlock();
                    // Base64 turns the arbitrary ciphertext bytes into text the StreamWriter can
                    // carry; for example, 32 cipher bytes become 44 characters.
                    string mss = Convert.ToBase64String(ms.ToArray());
                    stream.Write(mss);
                }
            }
            catch (Exception ex)
            {
                ServiceConfig.logger.LogError("Fehler beim Serialisieren von PrinterList", ex);
            }
            finally
            {
                // Checks IsReadLockHeld so that, after an exception partway through acquiring
                // them, only the locks actually taken are released.
                foreach (USBPrinter printer in this)
                {
                    if (printer.printerLock.IsReadLockHeld) printer.printerLock.ExitReadLock();
                }
                // The list lock is released last, reversing the order of acquisition.
                listLock.ExitReadLock();
                if (xmlWriter != null) xmlWriter.Close();
                if (cs != null) cs.Close();
                if (ms != null) ms.Close();
            }
        }
    }
}
