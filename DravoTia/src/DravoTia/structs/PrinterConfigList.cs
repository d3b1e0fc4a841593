/*
 * Holds the agent's list of PrinterInfo entries, guarded by a ReaderWriterLockSlim, and moves it
 * to and from XML. load reads a file into a new instance, save writes the whole list to a file,
 * and toStream writes it to a caller's stream while also holding each printer's own lock. The
 * lookups take the read lock and scan in list order; Add and Remove do not take listLock
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Printing;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

using DravoTia.server;
using DravoTia.definition;

namespace DravoTia.structs
{
 /************************************************************************/
    /* serializierbare Liste der Drucker
     */
    /************************************************************************/
    [System.SerializableAttribute()]
    [XmlRoot(Namespace = "", ElementName = "localAgentPrinters")]
    [DefaultPropertyAttribute("list")]
    public class PrinterConfigList
    {
        // prinerInfoListe

        [XmlElement("printerInfo")]
        public List<PrinterInfo> list = new List<PrinterInfo>();

        /// <summary>
        /// XmlIgnore keeps the lock out of the XML; a deserialized instance gets a fresh lock from
        /// this initializer.
        /// </summary>
        [XmlIgnore]
        public ReaderWriterLockSlim listLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Returns null after logging on any failure, such as a missing file or invalid XML, so
        /// callers must check for null before use.
        /// </summary>
        public static PrinterConfigList load(String filename)
        {
            FileStream fs = null;
            XmlReader reader = null;
            PrinterConfigList psl = null;
            try
            {
                fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                XmlReaderSettings settings = new XmlReaderSettings();
                // With character checking off, characters that XML 1.0 forbids pass through
                // instead of raising an error.
                settings.CheckCharacters = false;
                reader = System.Xml.XmlReader.Create(fs, settings);
                XmlSerializer xml = new XmlSerializer(typeof(PrinterConfigList));
                psl = (PrinterConfigList)xml.Deserialize(reader);
            }
            catch (System.Exception ex)
            {
                ServiceConfig.logger.LogError("Fehler beim Deserialisieren von PrinterConfigList", ex);
            }
            finally
            {
                // Both are closed in finally so the file handle is released whether or not
                // deserialization succeeded.
                if (reader != null)
                {
                    reader.Close();
                }

                if (fs != null)
                {
                    fs.Close();
                }
            }
            return psl;
        }

        /// <summary>
        /// Lets foreach run over the instance directly; a List enumerator throws
        /// InvalidOperationException if the list changes mid-loop, which is why the lookups below
        /// hold listLock for the whole scan.
        /// </summary>
        public List<PrinterInfo>.Enumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }

        public void Add(PrinterInfo printer)
        {
            this.list.Add(printer);
        }

        /// <summary>
        /// Returns false when the entry is not in the list; matching uses PrinterInfo's Equals.
        /// </summary>
        public Boolean Remove(PrinterInfo printer)
        {
            return this.list.Remove(printer);
        }

        public Int32 Count
        {
            get
            {
                return this.list.Count;
            }
        }


        /// <summary>
        /// FileMode.Create replaces any existing file; the read lock is held through serialization
        /// so a thread holding the write lock cannot change the list mid-write, and failures are
        /// only logged.
        /// </summary>
        public void save(string filename)
        {
            FileStream fs = null;
            XmlWriter writer = null;
            try
            {
                this.listLock.EnterReadLock();
                fs = new FileStream(filename, FileMode.Create, FileAccess.Write);
                XmlSerializer xml = new XmlSerializer(this.GetType());
                XmlWriterSettings xmlSettings = new XmlWriterSettings();
                xmlSettings.Indent = true;
                xmlSettings.CheckCharacters = false;
                writer = XmlWriter.Create(fs, xmlSettings);
                xml.Serialize(writer, this);
            }
            catch (System.Exception ex)
            {
                ServiceConfig.logger.LogError("Fehler beim Serialisieren von PrinterConfigList", ex);
            }
            finally
            {
                this.listLock.ExitReadLock();

                if (writer != null)
                {
                    // Closing the writer flushes buffered XML into fs; fs is closed separately
                    // because CloseOutput is left at its default of false.
                    writer.Close();
                }

                if (fs != null)
                {
                    fs.Close();
                }
            }
        }


        /// <summary>
        /// Returns the first entry whose devicePath equals the argument by ordinal string
        /// comparison, or null; the finally releases the read lock even on the early return from
        /// inside the loop.
        /// </summary>
        public PrinterInfo getByDevicePath(string devicePath)
        {
            try
            {
                this.listLock.EnterReadLock();

                foreach (PrinterInfo info in this)
                {
                    if (info.devicePath == devicePath)
                    {
                        return info;
                    }
                }
            }
            finally
            {
                this.listLock.ExitReadLock();
            }

            return null;
        }

        /// <summary>
        /// Same scan as getByDevicePath, matching deviceInstanceID instead.
        /// </summary>
        public PrinterInfo getByDeviceInstanceID(string deviceInstanceID)
        {
            try
            {
                this.listLock.EnterReadLock();

                foreach (PrinterInfo info in this)
                {
                    if (info.deviceInstanceID == deviceInstanceID)
                    {
                        return info;
                    }
                }
            }
            finally
            {
                this.listLock.ExitReadLock();
            }

            return null;
        }


        /// <summary>
        /// Lock order is listLock first, then each printer's printerLock in list order, so neither
        /// the list nor any entry changes while it is serialized.
        /// </summary>
        public void toStream(StreamWriter stream)
        {
            XmlWriter writer = null;

            MemoryStream memstream = new MemoryStream();

            try
            {
                this.listLock.EnterReadLock();
                XmlSerializer xml = new XmlSerializer(this.GetType());
                XmlWriterSettings xmlSettings = new XmlWriterSettings();
                xmlSettings.Indent = true;
                xmlSettings.CheckCharacters = false;
                writer = XmlWriter.Create(stream, xmlSettings);

                foreach (PrinterInfo info in this)
                {
                    info.printerLock.EnterReadLock();
                }

                xml.Serialize(writer, this);
            }
            catch (System.Exception ex)
            {
                ServiceConfig.logger.LogError("Fehler beim Serialisieren von PrinterConfigList", ex);
            }
            finally
            {
                // All printer locks are released before listLock, the reverse of the order they
                // were taken in.
                foreach (PrinterInfo info in this)
                {
                    info.printerLock.ExitReadLock();
                }

                this.listLock.ExitReadLock();

                // CloseOutput stays false here, so closing the writer flushes the XML but leaves
                // the caller's stream open.
                if (writer != null)
                {
                    writer.Close();
                }

                if (memstream != null)
                {
                    memstream.Close();
                }
            }
        }
    }
}
