/*
 * Loads and saves printer definition documents as XML, optionally AES-encrypted, and picks which
 * definition file applies to a given printer. ModelDefinitionOid, SuppliesDefinition and
 * ModelDefinition each pair plain and encrypted load and save methods with private stream helpers
 * that derive the same key on every call, so a file written by a Cr save method can be read by the
 * matching Cr load. Their lookup methods try a file named on the printer first, then fall back
 * through manufacturer/model, manufacturer generic and global defaults, record the chosen
 * reference on the printer, and load it. NameCleanup applies ordered regex rewrite rules to names.
 * RequestPattern scans printer response lines for a marker row, extracts a regex capture and
 * writes it into a named public field of a target object by reflection.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace DravoTia.definition
{
    /// <summary>
    /// The root element name modelDefinition is also used by ModelDefinition, so which class a file
    /// becomes depends on the serializer type the caller builds. The five XmlAttribute properties
    /// become attributes of the root, and every other property becomes a child element.
    /// </summary>
    [Serializable]
    [XmlRootAttribute("modelDefinition", Namespace = "")]
    public class ModelDefinitionOid
    {
        [XmlAttribute("Manufacturer")] public string Manufacturer { get; set; }
        [XmlAttribute("Model")] public string Model { get; set; }
        [XmlAttribute("Verified")] public bool Verified { get; set; }
        [XmlAttribute("Version")] public string Version { get; set; }
        [XmlAttribute("AgentVersion")] public string AgentVersion { get; set; }
        /// <summary>
        /// These totals and the oid-prefixed strings below are plain text elements; this class only
        /// stores them and never interprets their contents.
        /// </summary>
        public string totalCalculationMono { get; set; }
        public string totalCalculationColor { get; set; }
        public string oidDeviceDescription { get; set; }
        public string oidDeviceHostname { get; set; }
        public string oidPrtDeviceSerialNo { get; set; }
        public string oidDeviceFirmware { get; set; }
        public string oidClientName { get; set; }
        public string oidClientVersion { get; set; }
        public string oidConsoleExtraLine { get; set; }
        public string oidPrinterMono { get; set; }
        public string oidPrinterColor { get; set; }
        public string oidCopierMono { get; set; }
        public string oidCopierColor { get; set; }
        public string oidScannerCopier { get; set; }
        public string oidScannerFax { get; set; }
        public string oidScannerOther { get; set; }
        public string oidFaxMono { get; set; }
        public string oidFaxColor { get; set; }
        public string oidPagesMonoA4 { get; set; }
        public string oidPagesColorA4 { get; set; }
        public string oidPagesMonoA3 { get; set; }
        public string oidPagesColorA3 { get; set; }
        public string oidPagesMonoA5 { get; set; }
        public string oidPagesColorA5 { get; set; }
        public string oidPagesMonoOther { get; set; }
        public string oidPagesColorOther { get; set; }
        public string oidDuplex { get; set; }
        public string oidStapples { get; set; }

        /// <summary>
        /// With no XmlElement attribute, this list is written as a userTonerLevels wrapper with one
        /// userTonerLevel child per entry, and it stays null after loading a file that lacks the
        /// wrapper.
        /// </summary>
        public List<userTonerLevel> userTonerLevels { get; set; }
        #region Methods

        /// <summary>
        /// Creates or overwrites filename with unencrypted XML that load can read back.
        /// getPrinterDefinition does not use this format, because it reads through loadCr.
        /// </summary>
        public void save(string filename)
        {
            using FileStream strm = new FileStream(filename, FileMode.Create, FileAccess.Write);
            
            XmlSerializer serializer = new XmlSerializer(typeof(ModelDefinitionOid));

            serializer.Serialize(strm, this);

            if (strm != null)
            {
                strm.Close();
                strm.Dispose();
            }
        }

        /// <summary>
        /// Writes the same XML as save, but through an AES encrypting stream layered over the file
        /// stream, producing the format loadCr and getPrinterDefinition expect.
        /// </summary>
        public void saveCr(string filename)
        {
            using FileStream strm = new FileStream(filename, FileMode.Create, FileAccess.Write);

            XmlSerializer serializer = new XmlSerializer(typeof(ModelDefinitionOid));

            using CryptoStream cryptoStream = getCryptStream(strm);

            serializer.Serialize(cryptoStream, this);

            // The crypto stream holds back the last partial block until FlushFinalBlock pads and
            // writes it; without this step the file ends short and decryption fails.
            cryptoStream.FlushFinalBlock();

            if (cryptoStream != null)
            {
                cryptoStream.Close();
            }
                
            if (strm != null)
            {
                strm.Close();
                strm.Dispose();
            }
        }

        /// <summary>
        /// FileMode.Open makes a missing file throw instead of creating one, and XML whose root is
        /// not modelDefinition makes Deserialize throw InvalidOperationException.
        /// </summary>
        public static ModelDefinitionOid load(string filename)
        {
            using FileStream strm = new FileStream(filename, FileMode.Open, FileAccess.Read);

            XmlSerializer serializer = new XmlSerializer(typeof(ModelDefinitionOid));

            ModelDefinitionOid retVal = (ModelDefinitionOid)serializer.Deserialize(strm);
            
            if (strm != null)
            {
                strm.Close();
                strm.Dispose();
            }

            return retVal;
        }

        /// <summary>
        /// Deserializes straight from the decrypting stream, so the file must come from saveCr; a
        /// plain XML file or one encrypted with another key fails in decryption or parsing and
        /// throws.
        /// </summary>
        public static ModelDefinitionOid loadCr(string filename)
        {
            using FileStream strm = new FileStream(filename, FileMode.Open, FileAccess.Read);

            XmlSerializer serializer = new XmlSerializer(typeof(ModelDefinitionOid));
            
            ModelDefinitionOid retVal = (ModelDefinitionOid)serializer.Deserialize(getDecryptStream(strm));

            if (strm != null)
            {
                strm.Close();
                strm.Dispose();
            }

            return retVal;
        }

        /// <summary>
        /// Derives the key with PBKDF2 (Rfc2898DeriveBytes) at 65536 iterations and takes 16 bytes,
        /// giving AES-128. getCryptStream repeats the identical derivation, so both directions
        /// agree, and ECB mode needs no IV stored with the data.
        /// </summary>
        private static CryptoStream getDecryptStream(FileStream fs)
        {
            AesCryptoServiceProvider crypt = new AesCryptoServiceProvider();
            crypt.Mode = CipherMode.ECB;
            crypt.Padding = PaddingMode.PKCS7;

            byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            char[] pass = new char[] { 'P', 'L', 'A', 'C', 'E', 'H', 'O', 'L', 'D', 'E', 'R' };
            // The 65536-iteration derivation runs again on every call, so each encrypted load or
            // save pays its full cost.
            byte[] key = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(pass), salt, 65536).GetBytes(16);
            crypt.Key = key;

            return new CryptoStream(fs, crypt.CreateDecryptor(), CryptoStreamMode.Read);
        }

        /// <summary>
        /// The returned stream writes through to fs, so callers must finish it with FlushFinalBlock
        /// before fs is closed, as saveCr does.
        /// </summary>
        private static CryptoStream getCryptStream(FileStream fs)
        {
            AesCryptoServiceProvider crypt = new AesCryptoServiceProvider();
            crypt.Mode = CipherMode.ECB;
            crypt.Padding = PaddingMode.PKCS7;
            
            byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            char[] pass = new char[] { 'P', 'L', 'A', 'C', 'E', 'H', 'O', 'L', 'D', 'E', 'R' };
            byte[] key = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(pass), salt, 65536).GetBytes(16);
            crypt.Key = key;

            return new CryptoStream(fs, crypt.CreateEncryptor(), CryptoStreamMode.Write);
        }

        /// <summary>
        /// Searches under ServiceConfig.oidDataPath in this order: printer.oidDefinitionFile plus
        /// .scmf, then MANUFACTURER/MODEL.scmf, then MANUFACTURER/GENERIC.scmf, then the root
        /// GENERIC.scmf. For example, manufacturer "abc" and model "m1" with no named file, when
        /// ABC/M1.scmf exists, give detectedOidFile "ABC/M1". Whatever file is chosen is read with
        /// loadCr, so every .scmf file must be encrypted. If even the root GENERIC.scmf is missing,
        /// the FileNotFoundException from loadCr reaches the caller.
        /// </summary>
        public static ModelDefinitionOid getPrinterDefinition(DravoTia.structs.PrinterDetailInfo printer)
        {
            string definitionFile = "";
            string definitionReference = "";

            string path = ServiceConfig.oidDataPath;

            // The named file is appended to the path unchanged, without upper-casing. An empty
            // name or a missing file leaves definitionFile empty and falls through to the
            // fallback.
            if (!string.IsNullOrEmpty(printer.oidDefinitionFile) && File.Exists(path + "/" + printer.oidDefinitionFile + ".scmf"))
            {
                definitionFile = path + "/" + printer.oidDefinitionFile + ".scmf";
                definitionReference = printer.oidDefinitionFile;
            }

            //Use fallback
            if (string.IsNullOrEmpty(definitionFile))
            {
                definitionFile = path + "/GENERIC.scmf";
                definitionReference = "generic";

                // Manufacturer and model are upper-cased for the folder and file names, so on a
                // case-sensitive file system the folders and files must be stored in upper case.
                // The model is consulted only when the manufacturer folder exists.
                if (!string.IsNullOrEmpty(printer.manufacturer) && Directory.Exists(path + "/" + printer.manufacturer.ToUpper()))
                {
                    if (File.Exists(path + "/" + printer.manufacturer.ToUpper() + "/" + printer.model.ToUpper() + ".scmf"))
                    {
                        definitionFile = path + "/" + printer.manufacturer.ToUpper() + "/" + printer.model.ToUpper() + ".scmf";
                        definitionReference = printer.manufacturer.ToUpper() + "/" + printer.model.ToUpper();
                    }
                    else if (File.Exists(path + "/" + printer.manufacturer.ToUpper() + "/GENERIC.scmf"))
                    {
                        definitionFile = path + "/" + printer.manufacturer.ToUpper() + "/GENERIC.scmf";
                        definitionReference = printer.manufacturer.ToUpper() + "/GENERIC";
                    }
                }
            }

            // Only the short reference is stored, such as "generic" for the root fallback, and it
            // is stored before loading, so it is set even if loadCr then throws.
            printer.detectedOidFile = definitionReference;

            ServiceConfig.logger.LogDebug("Loading OidModelDefinition: " + definitionFile, 999);

            return loadCr(definitionFile);
        }
        #endregion
    }

    /// <summary>
    /// XmlElement flattens supplies into repeated supply elements directly under the root. The two
    /// color counts keep their initial values of 1 and 0 when the file omits them.
    /// </summary>
    [Serializable]
    [XmlRootAttribute("suppliesDefinition", Namespace = "")]
    public class SuppliesDefinition
    {
        public int numberOfProcessColors = 1;
        public int numberOfSpotColors = 0;
        [XmlElement("supply")]
        public List<DravoTia.structs.Supply> supplies;


        #region Methods

        /// <summary>
        /// Plain XML loader used by getSuppliesDefinition. It is protected, so code outside the
        /// class hierarchy reaches it only through that lookup.
        /// </summary>
        protected static SuppliesDefinition loadDefinition(string filename)
        {
            using FileStream strm = new FileStream(filename, FileMode.Open, FileAccess.Read);

            XmlReaderSettings settings = new XmlReaderSettings();
            // With CheckCharacters off, the reader accepts characters outside the XML character
            // range instead of throwing on them.
            settings.CheckCharacters = false;

            XmlReader reader = XmlReader.Create(strm, settings);
            
            XmlSerializer serializer = new XmlSerializer(typeof(SuppliesDefinition));

            SuppliesDefinition retVal = (SuppliesDefinition)serializer.Deserialize(reader);

            if (strm != null)
            {
                strm.Close();
                strm.Dispose();
            }

            return retVal;
        }

        /// <summary>
        /// Uses the same relaxed character checking as loadDefinition, but reads through the
        /// decrypting stream, so the file must come from saveDefinitionCr.
        /// </summary>
        public static SuppliesDefinition loadDefinitionCr(string filename)
        {
            using FileStream strm = new FileStream(filename, FileMode.Open, FileAccess.Read);

            XmlSerializer serializer = new XmlSerializer(typeof(SuppliesDefinition));

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.CheckCharacters = false;

            XmlReader reader = XmlReader.Create(getDecryptStream(strm), settings);

            SuppliesDefinition retVal = (SuppliesDefinition)serializer.Deserialize(reader);

            if (strm != null)
            {
                strm.Close();
                strm.Dispose();
            }

            return retVal;
        }

        /// <summary>
        /// The serializer is built from the runtime type. Indented output with CheckCharacters off
        /// lets values that loadDefinition accepted be written back without an exception.
        /// </summary>
        public void saveDefinition(string filename)
        {
            using FileStream strm = new FileStream(filename, FileMode.Create, FileAccess.Write);

            XmlSerializer serializer = new XmlSerializer(this.GetType());

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.CheckCharacters = false;

            XmlWriter writer = XmlWriter.Create(strm, settings);
            
            serializer.Serialize(writer, this);
            
            if (strm != null)
            {
                strm.Close();
                strm.Dispose();
            }
        }

        /// <summary>
        /// Output is not indented, unlike saveDefinition. The document is serialized completely
        /// first, and only then does FlushFinalBlock pad and write the final AES block.
        /// </summary>
        public void saveDefinitionCr(string filename)
        {
            using FileStream strm = new FileStream(filename, FileMode.Create, FileAccess.Write);

            XmlSerializer serializer = new XmlSerializer(typeof(SuppliesDefinition));

            using CryptoStream cryptoStream = getCryptStream(strm);

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.CheckCharacters = false;

            XmlWriter writer = XmlWriter.Create(cryptoStream, settings);

            serializer.Serialize(writer, this);

            cryptoStream.FlushFinalBlock();

            if (cryptoStream != null)
            {
                cryptoStream.Close();
            }

            if (strm != null)
            {
                strm.Close();
                strm.Dispose();
            }
        }

        /// <summary>
        /// Uses the same derivation as the helpers in ModelDefinitionOid, so encrypted files of all
        /// three definition types share one key.
        /// </summary>
        private static CryptoStream getDecryptStream(FileStream fs)
        {
            AesCryptoServiceProvider crypt = new AesCryptoServiceProvider();
            crypt.Mode = CipherMode.ECB;
            crypt.Padding = PaddingMode.PKCS7;

            byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            char[] pass = new char[] { 'P', 'L', 'A', 'C', 'E', 'H', 'O', 'L', 'D', 'E', 'R' };
            byte[] key = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(pass), salt, 65536).GetBytes(16);
            crypt.Key = key;
            
            return new CryptoStream(fs, crypt.CreateDecryptor(), CryptoStreamMode.Read);
        }

        private static CryptoStream getCryptStream(FileStream fs)
        {
            AesCryptoServiceProvider crypt = new AesCryptoServiceProvider();
            crypt.Mode = CipherMode.ECB;
            crypt.Padding = PaddingMode.PKCS7;
            
            byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            char[] pass = new char[] { 'P', 'L', 'A', 'C', 'E', 'H', 'O', 'L', 'D', 'E', 'R' };
            byte[] key = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(pass), salt, 65536).GetBytes(16);
            crypt.Key = key;

            return new CryptoStream(fs, crypt.CreateEncryptor(), CryptoStreamMode.Write);
        }

        /// <summary>
        /// Searches under ServiceConfig.suppliesDataPath, using printer.deviceSuppliesFile plus
        /// .xml when that file exists. Otherwise the base name is "mono", or "color" when
        /// printer.isColorPrinter is set. Inside an existing manufacturer folder,
        /// MANUFACTURER/MODEL.xml is tried, and then MANUFACTURER/&lt;current reference&gt;.xml.
        /// The selected file is read with the plain loadDefinition, not loadDefinitionCr.
        /// </summary>
        public static SuppliesDefinition getSuppliesDefinition(DravoTia.structs.PrinterDetailInfo printer)
        {
            string definitionFile = "";
            string definitionReference = "";

            string path = ServiceConfig.suppliesDataPath;

            if (!string.IsNullOrEmpty(printer.deviceSuppliesFile) && File.Exists(path + "/" + printer.deviceSuppliesFile + ".xml"))
            {
                definitionFile = path + "/" + printer.deviceSuppliesFile + ".xml";
                definitionReference = printer.deviceSuppliesFile;
            }

            //Use fallback
            if (string.IsNullOrEmpty(definitionFile))
            {
                definitionReference = "mono";
                if (printer.isColorPrinter)
                {
                    definitionReference = "color";
                }
                definitionFile = path + "/" + definitionReference + ".xml";

                if (!string.IsNullOrEmpty(printer.manufacturer) && Directory.Exists(path + "/" + printer.manufacturer.ToUpper()))
                {
                    if (File.Exists(path + "/" + printer.manufacturer.ToUpper() + "/" + printer.model.ToUpper() + ".xml"))
                    {
                        definitionFile = path + "/" + printer.manufacturer.ToUpper() + "/" + printer.model.ToUpper() + ".xml";
                        definitionReference = printer.manufacturer.ToUpper() + "/" + printer.model.ToUpper();
                    }

                    // This check uses whatever reference the previous step left. Take a color
                    // printer with manufacturer "abc" and model "m1": if ABC/M1.xml exists, the
                    // reference is "ABC/M1" and this tests ABC/ABC/M1.xml. Otherwise it tests
                    // ABC/color.xml and, if that file exists, the reference becomes "ABC/color".
                    if (File.Exists(path + "/" + printer.manufacturer.ToUpper() + "/" + definitionReference + ".xml"))
                    {
                        definitionFile = path + "/" + printer.manufacturer.ToUpper() + "/" + definitionReference + ".xml";
                        definitionReference = printer.manufacturer.ToUpper() + "/" + definitionReference;
                    }
                }
            }

            // The reference is stored before loading, so detectedSuppliesFile is set even when
            // loadDefinition throws.
            printer.detectedSuppliesFile = definitionReference;

            return loadDefinition(definitionFile);
        }
        #endregion
    }

    /// <summary>
    /// Adds only the variablesRequest root name; every member comes from BaseRequest.
    /// </summary>
    [Serializable]
    [XmlRootAttribute("variablesRequest", Namespace = "")]
    public class VariablesRequest : BaseRequest
    {
    }

    [Serializable]
    [XmlRootAttribute("manufacturerCleanup", Namespace = "")]
    public class ManufacturerCleanup : NameCleanup
    {
        /// <summary>
        /// Reads manufacturercleanup.xml under ServiceConfig.modelDataPath as plain XML on each
        /// call, with no caching.
        /// </summary>
        public static ManufacturerCleanup loadDefinition()
        {
            return loadDefinition<ManufacturerCleanup>(ServiceConfig.modelDataPath + "/manufacturercleanup.xml",
                typeof(ManufacturerCleanup));
        }
    }

    [Serializable]
    [XmlRootAttribute("modelCleanup", Namespace = "")]
    public class ModelCleanup : NameCleanup
    {
        /// <summary>
        /// Re-reads modelcleanup.xml on every call, and assignValue calls this once per value it
        /// cleans.
        /// </summary>
        public static ModelCleanup loadDefinition()
        {
            return loadDefinition<ModelCleanup>(ServiceConfig.modelDataPath + "/modelcleanup.xml", typeof(ModelCleanup));
        }
    }

    /// <summary>
    /// Shares its root name with ModelDefinitionOid but has different members. There is one request
    /// object per query type, and each stays null unless its element is present in the XML.
    /// </summary>
    [Serializable]
    [XmlRootAttribute("modelDefinition", Namespace = "")]
    public class ModelDefinition
    {
        public bool supportsOID;
        public IDRequest idRequest = null;
        public UStatusRequest uStatusRequest = null;
        public StatusRequest statusRequest = null;
        public ConfigRequest configRequest = null;
        public PagecountRequest pagecountRequest = null;
        public VariablesRequest variablesRequest = null;
        public SeltezoConfigRequest seltezoConfigRequest = null;
        public SeltezoInTrayRequest seltezoInTrayRequest = null;
        public ObjectRequest objectRequest = null;

        /// <summary>
        /// CR LF is used when the file has no rowMarker element. The same applies to stopQueue,
        /// which stays true unless the file sets it.
        /// </summary>
        public string rowMarker = "\r\n";
        public bool stopQueue = true;

        #region Methods

        /// <summary>
        /// Applies the same relaxed character checking as SuppliesDefinition, and is reached from
        /// outside the class only through getPrinterDefinition.
        /// </summary>
        protected static ModelDefinition loadDefinition(string filename)
        {
            using FileStream strm = new FileStream(filename, FileMode.Open, FileAccess.Read);

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.CheckCharacters = false;

            XmlReader reader = XmlReader.Create(strm, settings);


            XmlSerializer serializer = new XmlSerializer(typeof(ModelDefinition));

            ModelDefinition retVal = (ModelDefinition)serializer.Deserialize(reader);

            if (strm != null)
            {
                strm.Close();
                strm.Dispose();
            }

            return retVal;
        }

        /// <summary>
        /// The file must come from saveDefinitionCr, since it is read through the shared-key
        /// decrypting stream.
        /// </summary>
        public static ModelDefinition loadDefinitionCr(string filename)
        {
            using FileStream strm = new FileStream(filename, FileMode.Open, FileAccess.Read);

            XmlSerializer serializer = new XmlSerializer(typeof(ModelDefinition));


            XmlReaderSettings settings = new XmlReaderSettings();
            settings.CheckCharacters = false;

            XmlReader reader = XmlReader.Create(getDecryptStream(strm), settings);

            ModelDefinition retVal = (ModelDefinition)serializer.Deserialize(reader);

            if (strm != null)
            {
                strm.Close();
                strm.Dispose();
            }

            return retVal;
        }

        /// <summary>
        /// Unlike the SuppliesDefinition version, this output is not indented.
        /// </summary>
        public void saveDefinition(string filename)
        {
            using FileStream strm = new FileStream(filename, FileMode.Create, FileAccess.Write);

            XmlSerializer serializer = new XmlSerializer(this.GetType());

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.CheckCharacters = false;

            XmlWriter writer = XmlWriter.Create(strm, settings);
            
            serializer.Serialize(writer, this);
            
            if (strm != null)
            {
                strm.Close();
                strm.Dispose();
            }
        }

        /// <summary>
        /// The document is serialized completely before FlushFinalBlock writes the padded final
        /// block. Without that flush, the trailing bytes never reach the file.
        /// </summary>
        public void saveDefinitionCr(string filename)
        {
            using FileStream strm = new FileStream(filename, FileMode.Create, FileAccess.Write);

            XmlSerializer serializer = new XmlSerializer(typeof(ModelDefinition));

            using CryptoStream cryptoStream = getCryptStream(strm);

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.CheckCharacters = false;

            XmlWriter writer = XmlWriter.Create(cryptoStream, settings);

            serializer.Serialize(writer, this);

            cryptoStream.FlushFinalBlock();

            if (cryptoStream != null)
            {
                cryptoStream.Close();
            }

            if (strm != null)
            {
                strm.Close();
                strm.Dispose();
            }
        }

        private static CryptoStream getDecryptStream(FileStream fs)
        {
            AesCryptoServiceProvider crypt = new AesCryptoServiceProvider();
            crypt.Mode = CipherMode.ECB;
            crypt.Padding = PaddingMode.PKCS7;

            byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            char[] pass = new char[] { 'P', 'L', 'A', 'C', 'E', 'H', 'O', 'L', 'D', 'E', 'R' };
            byte[] key = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(pass), salt, 65536).GetBytes(16);
            crypt.Key = key;

            return new CryptoStream(fs, crypt.CreateDecryptor(), CryptoStreamMode.Read);
        }

        private static CryptoStream getCryptStream(FileStream fs)
        {
            AesCryptoServiceProvider crypt = new AesCryptoServiceProvider();
            crypt.Mode = CipherMode.ECB;
            crypt.Padding = PaddingMode.PKCS7;
            
            byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            char[] pass = new char[] { 'P', 'L', 'A', 'C', 'E', 'H', 'O', 'L', 'D', 'E', 'R' };
            byte[] key = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(pass), salt, 65536).GetBytes(16);
            crypt.Key = key;

            return new CryptoStream(fs, crypt.CreateEncryptor(), CryptoStreamMode.Write);
        }

        /// <summary>
        /// Follows the same search order as ModelDefinitionOid.getPrinterDefinition, but with .xml
        /// files under ServiceConfig.modelDataPath and lower-case generic.xml names. It records
        /// detectedDefinitionFile and loads with the plain loadDefinition. Example: with no named
        /// file, an ABC folder, no ABC/M1.xml and an existing ABC/generic.xml, the reference is
        /// "ABC/generic".
        /// </summary>
        public static ModelDefinition getPrinterDefinition(DravoTia.structs.PrinterDetailInfo printer)
        {
            string definitionFile = "";
            string definitionReference = "";

            string path = ServiceConfig.modelDataPath;

            if (!string.IsNullOrEmpty(printer.deviceDefinitionFile) && File.Exists(path + "/" + printer.deviceDefinitionFile + ".xml"))
            {
                definitionFile = path + "/" + printer.deviceDefinitionFile + ".xml";
                definitionReference = printer.deviceDefinitionFile;
            }

            //Use fallback
            if (string.IsNullOrEmpty(definitionFile))
            {
                definitionFile = path + "/generic.xml";
                definitionReference = "generic";

                if (!string.IsNullOrEmpty(printer.manufacturer) && Directory.Exists(path + "/" + printer.manufacturer.ToUpper()))
                {
                    if (File.Exists(path + "/" + printer.manufacturer.ToUpper() + "/" + printer.model.ToUpper() + ".xml"))
                    {
                        definitionFile = path + "/" + printer.manufacturer.ToUpper() + "/" + printer.model.ToUpper() + ".xml";
                        definitionReference = printer.manufacturer.ToUpper() + "/" + printer.model.ToUpper();
                    }
                    else if (File.Exists(path + "/" + printer.manufacturer.ToUpper() + "/generic.xml"))
                    {
                        definitionFile = path + "/" + printer.manufacturer.ToUpper() + "/generic.xml";
                        definitionReference = printer.manufacturer.ToUpper() + "/generic";
                    }
                }
            }

            printer.detectedDefinitionFile = definitionReference;
            ServiceConfig.logger.LogDebug("Loading ModelDefinition: " + definitionFile, 999);
            return loadDefinition(definitionFile);
        }
        #endregion
    }

    /// <summary>
    /// Holds an ordered list of cleanupPattern elements. Each subclass supplies its own root name
    /// and file location.
    /// </summary>
    public class NameCleanup
    {
        [XmlElement("cleanupPattern")]
        public List<CleanupPattern> cleanupList = new List<CleanupPattern>();
        
        /// <summary>
        /// Runs every pattern in list order on a running value, so later patterns see the output of
        /// earlier ones. Case handling is applied before the regex test, even if the regex then
        /// fails. Example: one pattern with upperCase, match "^ABC " and replaceFirst with an empty
        /// value turns "abc M1" into "ABC M1" and then into "M1".
        /// </summary>
        public string clean(string name, string manufacturer)
        {
            string retVal = name;
            foreach (CleanupPattern curPattern in cleanupList)
            {
                // A pattern applies when it has no manufacturer, when the caller gives none, or
                // when both match ignoring case; the negated inequality is an equality test.
                if (string.IsNullOrEmpty(curPattern.manufacturer) || string.IsNullOrEmpty(manufacturer) || !(curPattern.manufacturer.ToUpper() != manufacturer.ToUpper()))
                {
                    switch (curPattern.caseHandling)
                    {
                        case CleanupPattern.caseHandlings.lowerCase:
                            retVal = retVal.ToLower();
                            break;
                        case CleanupPattern.caseHandlings.upperCase:
                            retVal = retVal.ToUpper();
                            break;
                        case CleanupPattern.caseHandlings.none:
                            break;
                        default:
                            break;
                    }

                    // match takes priority over pattern when both are set. A new Regex is built
                    // for each pattern on each call, and an invalid expression throws
                    // ArgumentException.
                    System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(
                        string.IsNullOrEmpty(curPattern.match) ? curPattern.pattern : curPattern.match);
                    if (re.Match(retVal).Success)
                    {
                        // replaceAll and replaceFirst treat value as a .NET replacement string, so
                        // $1 refers to a capture group. replaceFull sets value literally and
                        // returns at once, skipping all later patterns.
                        switch (curPattern.function)
                        {
                            case CleanupPattern.cleanFunctions.replaceAll:
                                retVal = re.Replace(retVal, curPattern.value);
                                break;
                            case CleanupPattern.cleanFunctions.replaceFirst:
                                retVal = re.Replace(retVal, curPattern.value, 1);
                                break;
                            case CleanupPattern.cleanFunctions.replaceFull:
                                retVal = curPattern.value;
                                return retVal;
                            default:
                                break;
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// With no manufacturer, every pattern applies regardless of its own manufacturer filter.
        /// </summary>
        public string clean(string name)
        {
            return clean(name, null);
        }

        /// <summary>
        /// The type argument decides which XML root is expected, while T is only the cast target;
        /// if they disagree, a successful read still ends in InvalidCastException.
        /// </summary>
        protected static T loadDefinition<T>(string path, System.Type type)
        {
            using FileStream strm = new FileStream(path, FileMode.Open, FileAccess.Read);

            XmlSerializer serializer = new XmlSerializer(type);

            T retVal = (T)serializer.Deserialize(strm);

            if (strm != null)
            {
                strm.Close();
                strm.Dispose();
            }

            return retVal;
        }

        /// <summary>
        /// Serializing the runtime type keeps the subclass root name, such as modelCleanup, so the
        /// matching loadDefinition can read the file back.
        /// </summary>
        public void saveDefinition(string path)
        {
            using FileStream strm = new FileStream(path, FileMode.Create, FileAccess.Write);

            XmlSerializer serializer = new XmlSerializer(this.GetType());

            serializer.Serialize(strm, this);

            if (strm != null)
            {
                strm.Close();
                strm.Dispose();
            }
        }
    }

    [Serializable]
    [XmlRootAttribute("pagecountRequest", Namespace = "")]
    public class PagecountRequest : BaseRequest
    {
    }

    /// <summary>
    /// Describes how to pull one value out of a printer response. The first capture group of
    /// resultPattern is written into the public field named targetField, converted according to
    /// targetType.
    /// </summary>
    public class RequestPattern
    {
        public string targetField;
        public string targetType;
        public string resultPattern;
        public string resultCleaner;

        /// <summary>
        /// Compared against the 0-based index of a line within the whole response list; see
        /// rowCounter in handlePattern.
        /// </summary>
        public int resultRow;

        /// <summary>
        /// Finds lines containing request.printerResponse, compared case-insensitively, and
        /// searches only the lines after the first such marker. The first later line whose regex
        /// matches is assigned to target, and the scan stops there. Returns true only when a value
        /// was assigned; with no marker or no match, target is left unchanged.
        /// </summary>
        public bool handlePattern(object target, string[] resultsList, BaseRequest request, object defaultValue)
        {
            bool returnValue = false;
            bool hitRow = false;

            // Each line raises rowCounter exactly once, whether or not it is a marker, so a line
            // is examined with rowCounter equal to its 0-based index. With lines [A, MARKER, B], B
            // is examined with index 2, which resultRow 2 selects.
            int rowCounter = 0;

            //OID hotfix to remove unused "{oid}"
            string rowRespPattern = request.printerResponse.Replace("\"{oid}\"", "");

            foreach (string result in resultsList)
            {
                object resultValue = defaultValue;
                if (result.ToUpper().Contains(rowRespPattern.ToUpper()))
                {
                    hitRow = true;
                    rowCounter++;

                    //search for responseFunction and call it. Just once at the beginning of the detection
                    if (!string.IsNullOrEmpty(request.printerResponseFunction) && !request.responseFunctionCalled)
                    {
                        // The method is looked up by name among this RequestPattern's public
                        // methods, such as zeroDisplayLines, and invoked with target. The called
                        // flag lives on request, so other patterns sharing that request skip the
                        // call.
                        System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(request.printerResponseFunction);
                        if (methodInfo != null)
                        {
                            methodInfo.Invoke(this, new object[] { target });
                            request.responseFunctionCalled = true;
                        }
                    }
                }
                else
                {
                    if (hitRow)
                    {
                        // At the line whose index equals resultRow, the capture is taken without
                        // the display-line counting done in the other branch.
                        if (resultRow > 0 && resultRow == rowCounter)
                        {
                            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(resultPattern);
                            System.Text.RegularExpressions.Match match = re.Match(result);
                            if (match.Success)
                            {
                                // Trims whitespace, then leading and trailing double quotes, then
                                // whitespace again; '  "ABC 1" ' becomes ABC 1. A regex without a
                                // group yields an empty string.
                                resultValue = match.Groups[1].Value.Trim().TrimStart('"').TrimEnd('"').Trim();

                                returnValue = true;
                            }
                        }
                        else
                        {
                            //Search for ResultPattern
                            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(resultPattern);
                            System.Text.RegularExpressions.Match match = re.Match(result);
                            if (match.Success)
                            {
                                resultValue = match.Groups[1].Value.Trim().TrimStart('"').TrimEnd('"').Trim();

                                returnValue = true;

                                //Extra for displayline. Count the display lines in the printer object
                                if (targetField.Contains("displayLine") && target.GetType().Name == "PrinterDetailInfo")
                                {
                                    ((DravoTia.structs.PrinterDetailInfo)target).numberOfDisplayLines++;
                                }
                            }
                        }

                        if (returnValue)
                        {
                            //Convert result to correctType, and apply to target
                            assignValue(target, resultValue);
                            // Stops at the first assigned value, so later matching lines are
                            // ignored.
                            break;
                        }
                    }

                    rowCounter++;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// The target is looked up as a public instance field, not a property. An unknown field
        /// name or an unlisted targetType leaves target unchanged. Conversion goes through Convert,
        /// so a non-numeric capture for long or int throws FormatException.
        /// </summary>
        private void assignValue(object target, object value)
        {
            object valueToUse = value;
            // The modelcleaner option reloads modelcleanup.xml for each assignment and cleans
            // without a manufacturer, so every pattern in that file applies.
            if (!string.IsNullOrWhiteSpace(resultCleaner) && resultCleaner.ToLower() == "modelcleaner")
            {
                valueToUse = ModelCleanup.loadDefinition().clean(valueToUse.ToString());
            }

            switch (targetType.ToLower())
            {
                case "string":
                case "object":
                    System.Reflection.FieldInfo ftarget = target.GetType().GetField(targetField, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    if (null != ftarget)
                    {
                        valueToUse = fixCharset(valueToUse.ToString());
                        ftarget.SetValue(target, valueToUse);
                    }
                    break;
                case "long":
                    System.Reflection.FieldInfo flongtarget = target.GetType().GetField(targetField, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    if (null != flongtarget)
                    {
                        flongtarget.SetValue(target, Convert.ToInt64(valueToUse));
                    }
                    break;
                case "int":
                    System.Reflection.FieldInfo fitarget = target.GetType().GetField(targetField, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    if (null != fitarget)
                    {
                        fitarget.SetValue(target, Convert.ToInt32(valueToUse));
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Replaces seven fixed two-character sequences with single letters. Only string and object
        /// targets pass through this step.
        /// </summary>
        private string fixCharset(string value)
        {
            return value.Replace("Ã¤", "ä").Replace("Ã¶", "ö").Replace("Ã¼", "ü"). Replace("Ã„", "Ä").Replace("Ã–", "Ö").Replace("Ãœ", "Ü").Replace("ÃŸ", "ß");
        }

        /// <summary>
        /// Public so that handlePattern can invoke it by name through printerResponseFunction. It
        /// resets the count that displayLine matches increase.
        /// </summary>
        public void zeroDisplayLines(DravoTia.structs.PrinterDetailInfo printer)
        {
            printer.numberOfDisplayLines = 0;
        }
    }
}
