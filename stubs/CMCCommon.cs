// Stand-in for the common library shared by the products: audio stream blocks, the phone-system
// storage names and the utility info bag handed to the state manager.
using System.Collections.Generic;

namespace CMCCommon
{
    public interface IExternalFloatStreamReceiver
    {
        void onStreamData(ExtFloatStream stream);
    }

    /// <summary>
    /// One block of mono float samples, -1..1.
    /// </summary>
    public class ExtFloatStream
    {
        public readonly float[] Samples;

        public ExtFloatStream(float[] samples)
        {
            Samples = samples;
        }
    }

    public static class CMCCommonDefs
    {
        public const string CMC_AUDIO_PHONE_SYSTEM_BASE_INPUT_GAIN = "CMC_AUDIO_PHONE_SYSTEM_BASE_INPUT_GAIN";
        public const string CMC_AUDIO_PHONE_SYSTEM_HANDSET_INPUT_GAIN = "CMC_AUDIO_PHONE_SYSTEM_HANDSET_INPUT_GAIN";
        public const string CMC_AUDIO_PHONE_SYSTEM_BASE_OUTPUT_GAIN = "CMC_AUDIO_PHONE_SYSTEM_BASE_OUTPUT_GAIN";
        public const string CMC_AUDIO_PHONE_SYSTEM_HANDSET_OUTPUT_GAIN = "CMC_AUDIO_PHONE_SYSTEM_HANDSET_OUTPUT_GAIN";
    }

    public class CMCUtilityInfo
    {
        public readonly int Id;

        public CMCUtilityInfo(int id)
        {
            Id = id;
        }
    }

    public class CMCUtilityInfoBag
    {
        internal readonly List<CMCUtilityInfo> Infos = new List<CMCUtilityInfo>();

        public void CMMAdd(CMCUtilityInfo info)
        {
            Infos.Add(info);
        }
    }
}
