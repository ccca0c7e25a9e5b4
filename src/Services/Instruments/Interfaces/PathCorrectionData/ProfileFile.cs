using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.PathCorrectionData
{
    public class ProfileProperties
    {
        public PortDirection Direction { get; set; }
    }

    /// <summary>
    /// The correction a port applies in one direction: the enabled correction sets of that
    /// direction, whose curves add up.
    /// </summary>
    public class ProfileData
    {
        public ProfileData()
        {
        }

        public ProfileData(PortDirection direction)
        {
            Properties.Direction = direction;
        }

        public ProfileProperties Properties { get; set; } = new ProfileProperties();

        /// <summary>
        /// One entry per enabled set of this direction.
        /// </summary>
        public List<CompensationSetData> CorrectionSets { get; set; } = new List<CompensationSetData>();

        /// <summary>
        /// The summed correction of the enabled sets.
        /// </summary>
        [XmlIgnore]
        public PathCorrection PathCorrectionData => PathCorrection.Sum(CorrectionSets.Select(c => c.PathCorrectionData));

        public override string ToString()
        {
            return string.Format("Profile {0}: sets [{1}]", Properties.Direction,
                string.Join(", ", CorrectionSets.Select(c => c.Properties.CorrectionSet)));
        }
    }

    /// <summary>
    /// The direction of a port and its Input/Output profiles (Profile.xml).
    /// </summary>
    public class ProfileFile
    {
        public PortDirection Direction { get; set; } = PortDirection.Both;

        public List<ProfileData> Profiles { get; set; } = new List<ProfileData>();

        public static ProfileFile Read(string path) => XmlFile.Read<ProfileFile>(path);

        public static void Write(ProfileFile data, string path) => XmlFile.Write(data, path);

        /// <summary>
        /// Drops the set's entry from every profile and, when the set is enabled, adds a copy of
        /// it to the profiles of its direction (both for a Both set); then writes the file.
        /// </summary>
        public static ProfileFile UpdateAndWrite(ProfileFile data, CompensationSetData set, string path)
        {
            foreach (var profile in data.Profiles)
            {
                profile.CorrectionSets.RemoveAll(c => c.Properties.CorrectionSet == set.Properties.CorrectionSet);
                if (set.Properties.Enable && (set.Properties.Direction == CSetDirection.Both || set.Properties.Direction == profile.Properties.Direction))
                {
                    profile.CorrectionSets.Add(new CompensationSetData
                    {
                        Properties = new CSetProperties { CorrectionSet = set.Properties.CorrectionSet, Direction = set.Properties.Direction, Enable = true },
                        PathCorrectionData = new PathCorrection { Measures = set.PathCorrectionData.Measures.ToList() }
                    });
                }
            }
            Write(data, path);
            return data;
        }
    }
}
