using HtmlAgilityPack;
using Newtonsoft.Json;
using System.IO;
using System.Xml.Serialization;


namespace CalleNix.Interfaces
{
    /// <summary>
    /// Extends ILot with descriptive read-only fields: estimate, descriptions, provenance, artist,
    /// measurements, image reference and stream, created date, edition, medium, condition,
    /// exhibitions and a nullable Signed. ImageStream carries XmlIgnore, so XML serialization skips
    /// it.
    /// </summary>
    public interface ILotDetails: ILot
    {
        string Estimate { get; }
        string Description { get; }
        string FullDescription { get; }
        string Provenance { get; }
        Artists Artist { get; }
        string Name { get; }
        string Measure { get; }
        Dimensions Dimension { get; }
        string CatalogueNotes { get; }
        string Image { get; }
        [XmlIgnore]
        Stream ImageStream { get; }
        string Created { get; }
        string Edition { get; }
        string Medium { get; }
        string Condition { get; }
        string ExhibitionHistory { get; }
        bool? Signed { get; }
    }
}
