/*
 * Holds connection names for two boards, each as a main host name paired with an auxiliary network
 * address; the Auxiliar pair is empty.
 */
namespace Keysight.Uxm.Platform.Services.Instruments
{
    public class BoardNames
    {
        public const string DcbA_Main = "AMC8.UXM";
        public const string DcbA_Aux  = "10.168.1.61";

        public const string PpmA_Main = "AMC2.UXM";
        public const string PpmA_Aux  = "10.168.1.2";

        public const string Auxiliar_Main = "";
        public const string Auxiliar_Aux  = "";
    }
}
