using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.UECalSequenceFileModel
{
    /// <summary>
    /// A UE calibration sequence file of the UE_CAL_Repo folder (XML), for example:
    /// <code>
    /// &lt;SequenceFileModel&gt;
    ///   &lt;ConnectorId&gt;...&lt;/ConnectorId&gt;
    ///   &lt;Configuration&gt;
    ///     &lt;SeqType&gt;Stepped&lt;/SeqType&gt; &lt;Size&gt;3&lt;/Size&gt; &lt;Duration&gt;10&lt;/Duration&gt; &lt;Offset&gt;0&lt;/Offset&gt;
    ///     &lt;PowerList&gt;&lt;string&gt;-10;-20;-30&lt;/string&gt;&lt;/PowerList&gt;
    ///     &lt;FrequencyList&gt;&lt;string&gt;1e9;2e9;3e9&lt;/string&gt;&lt;/FrequencyList&gt;
    ///   &lt;/Configuration&gt;
    /// &lt;/SequenceFileModel&gt;
    /// </code>
    /// </summary>
    public class SequenceFileModel
    {
        /// <summary>
        /// The connector the sequence runs on.
        /// </summary>
        public ConnectorId ConnectorId { get; set; }

        public SequenceConfiguration Configuration { get; set; } = new SequenceConfiguration();

        /// <summary>
        /// Reads a sequence file; a file that is not in this format throws InvalidOperationException.
        /// </summary>
        public SequenceFileModel Read(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (SequenceFileModel)new XmlSerializer(typeof(SequenceFileModel)).Deserialize(stream);
            }
        }
    }

    public class SequenceConfiguration
    {
        public SequenceType SeqType { get; set; }

        /// <summary>
        /// Number of steps.
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Step duration.
        /// </summary>
        public uint Duration { get; set; }

        /// <summary>
        /// Transition time between steps.
        /// </summary>
        public uint Offset { get; set; }

        /// <summary>
        /// Step powers in dBm; each entry may hold several values separated by semicolons.
        /// </summary>
        public List<string> PowerList { get; set; } = new List<string>();

        /// <summary>
        /// Step RF frequencies in Hz; each entry may hold several values separated by semicolons.
        /// </summary>
        public List<string> FrequencyList { get; set; } = new List<string>();
    }
}
