/*
 * Same layout as DeviceFileCollection but for named files, serialized under a DeviceBackupFiles
 * root element; the retrieval moment is kept in one DateTime and written as separate date and time
 * elements.
 */
using System;
using System.Xml.Serialization;

namespace DiscoveryTool {
  [XmlRootAttribute("DeviceBackupFiles")]
  public class DeviceNamedFileCollection {
    [XmlElement("Manufacturer")]
    public string Manufacturer { get; set; }
    [XmlElement("Model")]
    public string Model { get; set; }
    [XmlElement("FirmwareVersion")]
    public string FirmwareVersion { get; set; }
    [XmlIgnore]
    public DateTime RetrievalDateTime { get; set; }
    [XmlElement("RetrievalDate", DataType = "date")]
    public DateTime RetrievalDate {
      get { return RetrievalDateTime; }
      set { TimeSpan time = new TimeSpan(0);
            if (RetrievalDateTime != null) time = RetrievalDateTime.TimeOfDay;
            RetrievalDateTime = value.Date;
            RetrievalDateTime += time;
      }
    }
    [XmlElement("RetrievalTime", DataType = "time")]
    public DateTime RetrievalTime {
      get { return RetrievalDateTime; }
      // Keeps the stored date and replaces only the time; a stored date at 09:00 given 17:45
      // becomes that date at 17:45.
      set { DateTime date = new DateTime(0);
            if (RetrievalDateTime != null) date = RetrievalDateTime.Date;
            RetrievalDateTime = date;
            RetrievalDateTime += value.TimeOfDay;
      }
    }
    [XmlArray("Files")]
    public DeviceNamedFile[] Files;
  }
}
