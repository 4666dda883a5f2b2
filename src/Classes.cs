/*
 * Holds plain settings records: a mic's assigned camera and parent camera names, both defaulting
 * to "None", and a named split that lists mic numbers.
 */
using System.Collections.Generic;

namespace SmartMixDirector
{
    public class MicCamAssignment
    {
        public string MicName { get; set; } = "None";
        public string CamName { get; set; } = "None";
        public string ParentCamName { get; set; } = "None";
    }

    public class CustomSplitDefinition
    {
        public string SplitKey { get; set; } = "";
        public string FriendlyName { get; set; } = "";
        public List<int> MicNumbers { get; set; } = new();
    }
}
