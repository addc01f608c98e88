/*
 * Holds one scene of an OOTD project: the scene image with its persona and status, plus the fields
 * that track the video generated from it. It is a plain mutable class kept in
 * OotdProjectState.Scenes and saved as JSON with that state.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AIVideoStudio.App.Platform
{
    /// <summary>OOTD 项目里的一个场景：一套造型的场景图及其视频生成状态。</summary>
    public sealed class OotdProjectScene
    {
        public int Number { get; set; }
        public string Persona { get; set; } = "";
        public string ImagePath { get; set; } = "";
        public string Status { get; set; } = "";
        public string VideoPath { get; set; } = "";
        public string VideoStatus { get; set; } = "";
        public string VideoTaskId { get; set; } = "";
        public string VideoJobId { get; set; } = "";
        public string VideoLineId { get; set; } = "";
        public string VideoTier { get; set; } = "";
        /// <summary>
        /// Numeric video fields stay 0 until a video task fills them in.
        /// </summary>
        public long VideoUsageId { get; set; }
        public int VideoSeconds { get; set; }
    }
}
