using System;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;

namespace DiscoveryTool
{
    /// <summary>
    /// Melralin device class (either H or M series)
    /// </summary>
    class MelralinDevice : Device
    {
        /// <summary>
        /// Raw device data
        /// </summary>
        public byte[] deviceData;

        /// <summary>
        /// Product description
        /// </summary>
        private string description;

        /// <summary>
        /// Product ID
        /// </summary>
        private string productID;

        /// <summary>
        /// Machine code
        /// </summary>
        private int machineCode;

        /// <summary>
        /// Boolean determining if the device support ONVIF
        /// </summary>
        private bool supportsOnvif;



        /// <summary>
        /// Gets the device data
        /// </summary>
        public override object DiscoveryData
        {
            get
            {
                return this.deviceData;
            }
        }

        /// <summary>
        /// Gets or sets the device description
        /// </summary>
        public string Description
        {
            get { return this.description; }
            set
            {
                this.description = value;
                // The name passed must match the property name exactly, or bound controls will not
                // refresh.
                this.OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Gets or sets the machine code
        /// </summary>
        public int MachineCode
        {
            get { return this.machineCode; }
            set
            {
                this.machineCode = value;
                this.OnPropertyChanged("MachineCode");
            }
        }

        /// <summary>
        /// Gets or sets the product ID
        /// </summary>
        public string ProductID
        {
            get { return this.productID; }
            set
            {
                this.productID = value;
                this.OnPropertyChanged("ProductID");
            }
        }

        /// <summary>
        /// Product ID is from the H Series
        /// </summary>
        public bool IsHSeries
        {
            get
            {
                return (this.deviceType == DeviceType.MelralinH);
            }
        }

        /// <summary>
        /// Product ID is from the M Series
        /// </summary>
        public bool IsMSeries
        {
            get
            {
                return (this.deviceType == DeviceType.MelralinM);
            }
        }

        /// <summary>
        /// Gets or sets the OEM ID
        /// </summary>
        public byte OemID
        {
            // Unlike the other properties, setting this raises no change notification, so bound
            // views do not update when it changes after construction.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a boolean determining if the device supports ONVIF
        /// </summary>
        public bool SupportsOnvif
        {
            get { return this.supportsOnvif; }
            set
            {
                this.supportsOnvif = value;
                this.OnPropertyChanged("SupportsOnvif");
            }
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        public MelralinDevice(byte[] data, bool hSeries)
        {
            // The series is fixed here and never changed afterwards in this class, so IsHSeries
            // and IsMSeries always give opposite answers.
            if (hSeries)
            {
                this.deviceType = DeviceType.MelralinH;
            }
            else
            {
                this.deviceType = DeviceType.MelralinM;
            }

            // Every device of this vendor starts out marked as using default credentials, whatever
            // the reply holds.
            this.securityType = SecurityType.DefaultCredentials;

            // Assume that all Melralin products time stamp video in the local time converted to UTC time.
            this.TimeStoresLocal = true;

            // The array is kept by reference, and DiscoveryData hands out this same array, so
            // changes made by either side are seen by the other.
            this.deviceData = data;

            if (this.deviceData == null)
            {
                // With no discovery reply there is no OEM byte to read, so 255 is stored in its
                // place.
                this.OemID = 255;
            }
            else
            {
                // Byte 19 of the discovery reply is taken as the OEM ID, so a non-null reply
                // shorter than 20 bytes throws IndexOutOfRangeException here.
                this.OemID = this.deviceData[19];
            }
        }

    }
}
