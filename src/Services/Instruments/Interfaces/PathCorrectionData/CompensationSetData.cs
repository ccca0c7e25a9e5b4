using System.IO;
using System.Xml.Serialization;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.PathCorrectionData
{
    /// <summary>
    /// Reads and writes the compensation XML files, creating the folder of a file on write.
    /// </summary>
    internal static class XmlFile
    {
        public static T Read<T>(string path)
        {
            // A missing file throws FileNotFoundException, which callers use to fall back to defaults.
            using (var stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public static void Write<T>(T data, string path)
        {
            var folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, data);
            }
        }
    }

    /// <summary>
    /// On/off state of the whole compensation system (System.xml).
    /// </summary>
    public class SystemData
    {
        public bool Enable { get; set; }

        public static SystemData Read(string path) => XmlFile.Read<SystemData>(path);

        public static void Write(SystemData data, string path) => XmlFile.Write(data, path);
    }

    public class CSetProperties
    {
        public CorrectionSet CorrectionSet { get; set; }
        public CSetDirection Direction { get; set; }
        public bool Enable { get; set; }
    }

    /// <summary>
    /// One correction set of a port (CSETn.xml): its properties and its measured correction.
    /// </summary>
    public class CompensationSetData
    {
        public CompensationSetData()
        {
        }

        /// <summary>
        /// A new set is disabled and has no measures.
        /// </summary>
        public CompensationSetData(CorrectionSet cset)
        {
            Properties.CorrectionSet = cset;
        }

        public CSetProperties Properties { get; set; } = new CSetProperties();

        public PathCorrection PathCorrectionData { get; set; } = new PathCorrection();

        public static CompensationSetData Read(string path) => XmlFile.Read<CompensationSetData>(path);

        public static void Write(CompensationSetData data, string path) => XmlFile.Write(data, path);

        public override string ToString()
        {
            return string.Format("{0} {1} {2}, {3} points", Properties.CorrectionSet, Properties.Direction,
                Properties.Enable ? "enabled" : "disabled", PathCorrectionData.Measures.Count);
        }
    }
}
