namespace Parametrics.EDID {
    /// <summary>
    /// Short video descriptor of a CEA-861 video data block: the video identification code (VIC) of a timing.
    /// </summary>
    public class VideoDescriptor {
        public int index { get; set; }
    }
}
