/*
 * Groups the files retrieved from one device with its manufacturer, model, firmware version and
 * retrieval moment for XML serialization, splitting that moment into separate date and time
 * elements.
 */
using System;
using System.Xml.Serialization;

namespace DiscoveryTool {
  [XmlRootAttribute("DeviceFileCollection")]
  public class DeviceFileCollection {
    [XmlElement("Manufacturer")]
    public string Manufacturer { get; set; }
    [XmlElement("Model")]
    public string Model { get; set; }
    [XmlElement("FirmwareVersion")]
    public string FirmwareVersion { get; set; }
    [XmlIgnore]
    public DateTime RetrievalDateTime { get; set; }
    [XmlElement("RetrievalDate", DataType="date")]
    public DateTime RetrievalDate {
      get { return RetrievalDateTime; }
      // Replaces the date but keeps the stored time of day, so the date and time elements combine
      // in either order; a stored 14:30 given a new date yields that date at 14:30.
      set { TimeSpan time = new TimeSpan(0);
            if (RetrievalDateTime != null) time = RetrievalDateTime.TimeOfDay;
            RetrievalDateTime = value.Date;
            RetrievalDateTime += time;
}
    }
    [XmlElement("RetrievalTime", DataType = "time")]
    public DateTime RetrievalTime {
      get { return RetrievalDateTime; }
      set { DateTime date = new DateTime(0);
            if (RetrievalDateTime != null) date = RetrievalDateTime.Date;
            RetrievalDateTime = date;
            RetrievalDateTime += value.TimeOfDay;
      }
    }
    [XmlArray("Files")]
    public DeviceFile[] Files;
  }
}
