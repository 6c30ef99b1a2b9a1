/*
 * Carries one device file for XML serialization: text in FileText or bytes in FileData, with
 * identifying strings.
 */
using System.Xml.Serialization;

namespace DiscoveryTool {
  [XmlRoot("DeviceFile")]
  public class DeviceFile {
    /// <summary>
    /// Derived from which payload is set and never serialized; both flags can be true, or both
    /// false.
    /// </summary>
    [XmlIgnore]
    public bool IsTextFile { get { return FileText != null; } }
    [XmlIgnore]
    public bool IsBinaryFile { get { return FileData != null; } }
    [XmlElement("Identification")]
    public string Identification { get; set; }
    [XmlElement("FileText")]
    public string FileText { get; set; }
    [XmlElement("FileId")]
    public string FileId { get; set; }
    [XmlElement("FileType")]
    public string FileType { get; set; }
    [XmlElement("FileOptions")]
    public string FileOptions { get; set; }
    [XmlElement("FileData")]
    public byte[] FileData { get; set; }
  }
}
