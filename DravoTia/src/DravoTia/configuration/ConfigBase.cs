/*
 * Lets a settings object write itself as indented XML and read a file back, optionally through
 * encrypting streams from Cryptographics. Both directions log failures instead of throwing: save
 * leaves behind whatever was written, and load returns null. load first tries plain XML and
 * retries once with decryption on any exception. A caller can therefore read a file without
 * knowing whether it was saved encrypted.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using DravoTia.server;

namespace DravoTia.configuration
{
    [Serializable()]
    public class ConfigBase
    {
        public void save<T>(String filename, bool crypt)
        {
            FileStream outFile = null;
            XmlWriter xmlWriter = null;
            CryptoStream cryptOut = null;

            try
            {
                // FileMode.Create truncates an existing file before anything is written.
                outFile = new FileStream(filename, FileMode.Create, FileAccess.Write);
                // The serializer is built for T rather than for the runtime type, so T is expected
                // to match the class of the object being saved.
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                // With character checking off, characters that XML forbids can be written, and
                // later read back, without an exception.
                settings.CheckCharacters = false;
                if (crypt)
                {
                    cryptOut = Cryptographics.getCryptStream(outFile);
                    xmlWriter = XmlWriter.Create(cryptOut, settings);
                }
                else
                {
                    xmlWriter = XmlWriter.Create(outFile, settings);
                }
                serializer.Serialize(xmlWriter, this);
                if (cryptOut != null)
                {
                    // FlushFinalBlock writes the padded last cipher block; without it the
                    // encrypted file ends short and cannot be decrypted.
                    cryptOut.FlushFinalBlock();
                }
            }
            catch (Exception e)
            {
                ServiceConfig.logger.LogError("Fehler beim Serialisieren von " + typeof(T).ToString(), e);
            }
            finally
            {
                // Closing the writer first flushes its buffered XML into the crypto stream before
                // that stream and the file are closed.
                if (xmlWriter != null) xmlWriter.Close();
                if (cryptOut != null) cryptOut.Close();
                if (outFile != null) outFile.Close();
            }
        }
        public static T load<T>(String filename, bool crypt) where T : class
        {
            FileStream inFile = null;
            XmlReader reader = null;
            CryptoStream cryptIn = null;

            try
            {
                inFile = new FileStream(filename, FileMode.Open, FileAccess.Read);
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.CheckCharacters = false;
                if (crypt)
                {
                    cryptIn = Cryptographics.getDecryptStream(inFile);
                    reader = XmlReader.Create(cryptIn, settings);
                }
                else
                {
                    reader = XmlReader.Create(inFile, settings);
                }
                XmlSerializer deserializer = new XmlSerializer(typeof(T));
                return (T)deserializer.Deserialize(reader);
            }
            catch (Exception e)
            {
                // plain reading failed: try to decrypt the file
                if (!crypt)
                    return load<T>(filename, true);
                // Only the decrypting attempt logs, so a file that fails both ways is reported
                // once, by the inner call.
                ServiceConfig.logger.LogError("Fehler beim Deserialisieren von " + typeof(T).ToString(), e);
            }
            finally
            {
                if (reader != null) reader.Close();
                if (cryptIn != null) cryptIn.Close();
                if (inFile != null) inFile.Close();
            }
            return default(T);
        }
    }
}
