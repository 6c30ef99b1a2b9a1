/*
 * Describes one device file by name, with its bytes, for XML; a null FileId, FileType or
 * FileOptions is written as an element marked xsi:nil rather than left out.
 */
using System.Xml.Serialization;

namespace DiscoveryTool {
  [XmlRoot("DeviceNamedFile")]
  public class DeviceNamedFile {
    [XmlElement("FileName")]
    public string FileName { get; set; }
    [XmlElement("FileId", IsNullable = true)]
    public string FileId { get; set; }
    [XmlElement("FileType", IsNullable = true)]
    public string FileType { get; set; }
    [XmlElement("FileOptions", IsNullable = true)]
    public string FileOptions { get; set; }
    [XmlElement("FileData")]
    public byte[] FileData { set; get; }
  }
}
