/*
 * Maps the JSON fields version, mode, git_branch, git_rev and compile_time of an answer onto
 * string properties through Newtonsoft.Json. Every value is kept as the raw string, without
 * parsing.
 */
using System;
using Newtonsoft.Json;

namespace TdcGUI
{
    public class DataLinkTargetAnswerVersion : DataLinkTargetAnswer
    {
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }
        [JsonProperty(PropertyName = "mode")]
        public string Mode { get; set; }
        [JsonProperty(PropertyName = "git_branch")]
        public string GitBranch { get; set; }
        [JsonProperty(PropertyName = "git_rev")]
        public string GitRev { get; set; }
        [JsonProperty(PropertyName = "compile_time")]
        public string CompileTime { get; set; }
    }
}
