/*
 * Holds a set of OID strings and a printer type value as one deviceDefinition XML document, and
 * reads or writes it with XmlSerializer, either as plain XML (save, load) or through AES (saveCr,
 * loadCr). The encrypted pair wraps the file stream in a CryptoStream from getCryptStream or
 * getDecryptStream. Both derive the key the same way, so a file written by saveCr can only be read
 * by loadCr, and a plain file only by load. Every public instance field becomes a child element of
 * the same name.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Xml.Serialization;


namespace DravoTia.definition
{
    [Serializable]
    [XmlRootAttribute("deviceDefinition", Namespace = "", IsNullable = false)]
    public class DefaultDefinitionOid
    {

        /// <summary>
        /// Static, so XmlSerializer neither writes nor reads it; it only holds a file name.
        /// </summary>
        public static string defaultDefinitionFile = "defaults";
        

	/// <summary>
	/// When the file lacks an element, the matching field stays null after loading.
	/// </summary>
	public string oidDeviceObjectId;
        public string oidDeviceLocation;

        public string oidDeviceContact;
        public string oidDeviceUptime;
        public string oidDeviceType;
        public string oidDeviceTypeFallback;
        public string oidDeviceTypeSanity;
        public string oidDeviceTypeSanity2;
        public string oidDeviceRefIndex;
        public string oidDeviceNumberOfInterfaces;
        public string oidDeviceInterfaceType;
        public string oidDeviceInterfaceIndexIp;
        public string oidDeviceInterfaceOpState;
        public string oidDeviceInterfaceAdminState;
        public string oidDeviceMacAddress;
        public string oidPrtDeviceSerialNo;
        public string oidGeneralLocale;
        public string oidLocaleCharset;
        public string oidConsoleLocale;

        public string oidPrtAlertServerityLevel;
        public string oidPrtAlertTrainingLevel;
        public string oidPrtAlertGroup;
        public string oidPrtAlertGroupIndex;
        public string oidPrtAlertCode;
        public string oidPrtAlertDescription;
        public string oidPrtAlertTime;
        public string oidPrtAlertEvents;

        public string oidDeviceState;

        public string oidPrtDisplayLines;
        public string oidPrtDisplayChars;
        public string oidPrtDisplayBuffer;

        public string oidPrtGeneralPrinterName;
        public string oidPrtTechnologie;
        public string oidPrtCounterUnit;
        public string oidPrtLifeCount;
        public string oidPrtPowerCount;
        public string oidPrtCurrentOperator;
        public string oidPrtServicePerson;
        public string oidPrtNoProcessColors;
        public string oidPrtNoSpotColors;

        public string oidCoverDescription;
        public string oidCoverState;

        public string oidInputTrayType;
        public string oidInputTrayMaxLevel;
        public string oidInputTrayLevel;
        public string oidInputTrayName;
        public string oidInputTrayDescription;
        public string oidInputTrayMediaType;
        public string oidInputTrayMediaColor;
        public string oidInputTrayMediaName;
        public string oidInputTrayStatus;
        public string oidInputTrayCapacityUnit;
        public string oidInputTrayVendorName;
        public string oidInputTrayModel;
        public string oidInputTrayVersion;
        public string oidInputTraySerialNo;

        public string oidInputTrayDimUnit;
        public string oidInputTrayDimMaxX;
        public string oidInputTrayDimMaxY;
        public string oidInputTrayDimChoosenX;
        public string oidInputTrayDimChoosenY;

        public string oidOutputTrayType;
        public string oidOutputTrayMaxLevel;
        public string oidOutputTrayLevel;
        public string oidOutputTrayName;
        public string oidOutputTrayStatus;
        public string oidOutputTrayDescription;
        public string oidOutputTrayStackingOrder;
        public string oidOutputTrayDeliveryOrientation;
        public string oidOutputTrayCapacityUnit;
        public string oidOutputTrayVendorName;
        public string oidOutputTrayModel;
        public string oidOutputTrayVersion;
        public string oidOutputTraySerialNo;

        public string oidOutputTrayDimUnit;
        public string oidOutputTrayDimMaxX;
        public string oidOutputTrayDimMaxY;
        public string oidOutputTrayDimMinX;
        public string oidOutputTrayDimMinY;

        public string oidTonerColor;
        public string oidTonerTyp;
        public string oidTonerLevel;
        public string oidTonerMaxLevel;
        public string oidTonerDescription;
        public string oidTonerColorIndex;
        public string oidTonerFillingType;
        public string oidTonerSupplyUnit;

        public string oidSeltezoLocalAgent;
        public string oidSeltezoLocalAgentVersion;
        public string oidSeltezoLocalAgentDevices;
        public string oidSeltezoLocalAgentDeviceIndex;

        public string valueDeviceTypePrinter;

        /// <summary>
        /// FileMode.Create creates the file, or truncates an existing one, before the plain XML is
        /// written.
        /// </summary>
        public void save(string filename) { 
            using FileStream fsWrite = new FileStream(filename, System.IO.FileMode.Create, FileAccess.Write);
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(DefaultDefinitionOid));

            xmlSerializer.Serialize(fsWrite, this);
            if (fsWrite!=null) {
                fsWrite.Close();
                fsWrite.Dispose();
            }
        }

        /// <summary>
        /// Same serialization as save, but the XML bytes pass through the encrypting stream before
        /// they reach the file.
        /// </summary>
        public void saveCr(string filename) { 
            using FileStream fsWrite = new FileStream(filename, System.IO.FileMode.Create, FileAccess.Write);
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(DefaultDefinitionOid));

            using CryptoStream theStream = getCryptStream(fsWrite);
            xmlSerializer.Serialize(theStream, this);
            // FlushFinalBlock pads and writes the last AES block while the file stream is still
            // open; the file stream is closed right after.
            theStream.FlushFinalBlock();

            if (theStream!=null) theStream.Close();
            if (fsWrite!=null) {
                fsWrite.Close();
                fsWrite.Dispose();
            }
        }

        /// <summary>
        /// The file must exist. XML whose root element is not deviceDefinition makes Deserialize
        /// throw InvalidOperationException.
        /// </summary>
        public static DefaultDefinitionOid load(string filename) {
            using FileStream fsRead = new FileStream(filename, System.IO.FileMode.Open, FileAccess.Read);
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(DefaultDefinitionOid));
            DefaultDefinitionOid result = (DefaultDefinitionOid)xmlSerializer.Deserialize(fsRead);

            if (fsRead!=null) {
                fsRead.Close();
                fsRead.Dispose();
            }

            return result;
        }

        public static DefaultDefinitionOid loadCr(string filename) {
            using FileStream fsRead = new FileStream(filename, System.IO.FileMode.Open, FileAccess.Read);
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(DefaultDefinitionOid));
            // Decrypts while deserializing, so the file must have been written by saveCr. A plain
            // XML file makes decryption or parsing throw.
            DefaultDefinitionOid result = (DefaultDefinitionOid)xmlSerializer.Deserialize(getDecryptStream(fsRead));

            if (fsRead!=null) {
                fsRead.Close();
                fsRead.Dispose();
            }

            return result;
        }

/// <summary>
/// Uses the same AES setup as getCryptStream. ECB mode uses no IV, so the key alone decides the
/// output. Padding is PKCS7, and the key is 16 bytes (128 / 8) drawn from PBKDF2 over the built-in
/// passphrase and salt with 65536 iterations. Any change here must also be made in getCryptStream,
/// or existing encrypted files stop loading.
/// </summary>
private static CryptoStream getDecryptStream(FileStream fs) {

    AesCryptoServiceProvider cryptic = new AesCryptoServiceProvider();
            cryptic.Mode = CipherMode.ECB;
    cryptic.Padding = PaddingMode.PKCS7;
    byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    char[] passphrase = new char[] { 'P', 'L', 'A', 'C', 'E', 'H', 'O', 'L', 'D', 'E', 'R' };
    Rfc2898DeriveBytes pbkdf = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(passphrase), salt, 65536);
    byte[] key = pbkdf.GetBytes(128 / 8);
    cryptic.Key = key;

            // Read mode: bytes are decrypted as the serializer pulls them from the file.
            return new CryptoStream(fs, cryptic.CreateDecryptor(), CryptoStreamMode.Read);
}

/// <summary>
/// Mirror of getDecryptStream; the key and the cipher settings must stay identical in both.
/// </summary>
private static CryptoStream getCryptStream(FileStream fs) {
    AesCryptoServiceProvider cryptic = new AesCryptoServiceProvider();
            cryptic.Mode = CipherMode.ECB;
    cryptic.Padding = PaddingMode.PKCS7;
    byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    char[] passphrase = new char[] { 'P', 'L', 'A', 'C', 'E', 'H', 'O', 'L', 'D', 'E', 'R' };
    Rfc2898DeriveBytes pbkdf = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(passphrase), salt, 65536);
    byte[] key = pbkdf.GetBytes(128 / 8);
    cryptic.Key = key;

    // Write mode: bytes written to this stream are encrypted into fs.
    return new CryptoStream(fs, cryptic.CreateEncryptor(), CryptoStreamMode.Write);
}
 
    }

}
