/*
 * Describes one printer for XML and binary serialization. It holds identity fields such as device
 * path, instance ID and queue name, capability flags, print rates and the names of definition
 * files. Runtime-only members (two locks and a handle) are excluded from both serializers and are
 * created fresh for each instance. The copy constructor clones every serialized field, while
 * setInfo overwrites only the configurable subset; PrinterList.load uses setInfo to lay
 * configuration entries over loaded printers.
 */
using DravoTia.printer;
using System;
using System.Threading;
using System.Xml.Serialization;

namespace DravoTia.structs
{

    [Serializable]
    [XmlRoot(ElementName = "printerInfo", Namespace = "")]
    public class PrinterInfo
    {
        /// <summary>
        /// Not serialized; PrinterList.toStream takes a read lock named printerLock on each printer
        /// while it serializes the list.
        /// </summary>
        [NonSerialized()]
        [XmlIgnore]
        public ReaderWriterLockSlim printerLock = new ReaderWriterLockSlim();

        [NonSerialized()]
        [XmlIgnore]
        public IntPtr handle = IntPtr.Zero;

        /// <summary>
        /// Created signalled, so the first wait passes at once and then resets the event until Set
        /// is called.
        /// </summary>
        [NonSerialized()]
        [XmlIgnore]
        public AutoResetEvent updateLock = new AutoResetEvent(true);

        public int deviceType;

        public string printerKey;

        public string printerName;

        public string printerQueueName;

        public string deviceInstanceID;

        public string devicePath;

        public string portName;

        public string location;

        public Boolean isPCLPrinter;

        public Boolean isColorPrinter;

        public Boolean bdc;

        public int printRate;

        public int printPagesPerMinute;

        public bool managed = true;

        public int mainDeviceIndex = 1;

        public string oidDefinitionFile = "";

        public string deviceDefinitionFile = "";

        public string deviceSuppliesFile = "";

        public string manufacturer = "";

        public string model = "";

        /// <summary>
        /// Copies the serialized fields only; the field initializers give the copy its own new
        /// locks and a zero handle. A null argument throws NullReferenceException.
        /// </summary>
        public PrinterInfo(PrinterInfo printerInfo)
        {
            deviceType = printerInfo.deviceType;
            printerKey = printerInfo.printerKey;
            printerName = printerInfo.printerName;
            printerQueueName = printerInfo.printerQueueName;
            deviceInstanceID = printerInfo.deviceInstanceID;
            devicePath = printerInfo.devicePath;
            portName =  printerInfo.portName;
            location = printerInfo.location;
            isPCLPrinter = printerInfo.isPCLPrinter;
            isColorPrinter = printerInfo.isColorPrinter;
            bdc = printerInfo.bdc;
            printRate = printerInfo.printRate;
            printPagesPerMinute = printerInfo.printPagesPerMinute;
            oidDefinitionFile = printerInfo.oidDefinitionFile;
            deviceDefinitionFile = printerInfo.deviceDefinitionFile;
            deviceSuppliesFile = printerInfo.deviceSuppliesFile;
            manufacturer = printerInfo.manufacturer;
            model = printerInfo.model;
            managed = printerInfo.managed;
            mainDeviceIndex = printerInfo.mainDeviceIndex;
        }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create instances while
        /// deserializing.
        /// </summary>
        public PrinterInfo()
        {
            managed = true;
        }

        /// <summary>
        /// Leaves the identity fields unchanged: device type, key, printer and queue names,
        /// instance ID, device path, PCL flag, bdc and mainDeviceIndex. A null argument changes
        /// nothing.
        /// </summary>
        public void setInfo(PrinterInfo printerInfo)
        {
            if (printerInfo != null)
            {
                portName = printerInfo.portName;
                location = printerInfo.location;
                isColorPrinter = printerInfo.isColorPrinter;
                printRate = printerInfo.printRate;
                printPagesPerMinute = printerInfo.printPagesPerMinute;
                oidDefinitionFile = printerInfo.oidDefinitionFile;
                deviceDefinitionFile = printerInfo.deviceDefinitionFile;
                deviceSuppliesFile = printerInfo.deviceSuppliesFile;
                manufacturer = printerInfo.manufacturer;
                model = printerInfo.model;
                managed = printerInfo.managed;
            }
        }
    }
}
