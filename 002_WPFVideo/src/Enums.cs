namespace Melmevo.WPF.Video
{
    /// <summary>
    /// The ways in which the audio of a video channel can be played.
    /// </summary>
    public enum AudioMode
    {
        /// <summary>
        /// The media framework chooses the audio output (for a channel: the <see cref="VideoPlayer.AudioMode"/> applies).
        /// </summary>
        Auto,

        /// <summary>
        /// The audio is played through DirectSound.
        /// </summary>
        DirectSound
    }

    /// <summary>
    /// The ways in which the video of a video channel can be rendered on a <see cref="VideoScreen"/>.
    /// </summary>
    public enum VideoMode
    {
        /// <summary>
        /// The media framework chooses the video output (for a channel: the <see cref="VideoPlayer.VideoMode"/> applies).
        /// </summary>
        Auto,

        /// <summary>
        /// The video is rendered through Direct3D.
        /// </summary>
        Direct3D,

        /// <summary>
        /// The video is rendered through Direct3D (the name under which the program selects <see cref="Direct3D"/>,
        /// also by its "-D3D" switch).
        /// </summary>
        SharpDX = Direct3D,

        /// <summary>
        /// The video is rendered through DirectShow.
        /// </summary>
        DirectX,

        /// <summary>
        /// The video is rendered through OpenGL.
        /// </summary>
        OpenGL
    }

    /// <summary>
    /// The ways in which a video channel seeks.
    /// </summary>
    public enum SeekMode
    {
        /// <summary>
        /// Seeks to the exact frame, flushing what is queued.
        /// </summary>
        Accurate,

        /// <summary>
        /// Seeks to the nearest key frame, flushing what is queued.
        /// </summary>
        Fast,

        /// <summary>
        /// Seeks to the exact frame, without flushing while playing.
        /// </summary>
        AccurateNonStop,

        /// <summary>
        /// Seeks to the nearest key frame, without flushing while playing.
        /// </summary>
        FastNonStop,

        /// <summary>
        /// Seeks to show the last frame of the video (given a position at or past its end); it seeks accurately.
        /// </summary>
        LastFrame,

        /// <summary>
        /// The normal seek: the same as <see cref="Accurate"/>.
        /// </summary>
        Default = Accurate,

        /// <summary>
        /// Seeks to the nearest key frame: the same as <see cref="Fast"/>.
        /// </summary>
        Keyframe = Fast
    }

    /// <summary>
    /// The test waves that fill the gaps in the audio; the values are those of the GStreamer audiotestsrc "wave" property.
    /// </summary>
    public enum AudioTestWave
    {
        /// <summary>
        /// No sound.
        /// </summary>
        Silence = 4,

        /// <summary>
        /// Pink noise.
        /// </summary>
        PinkNoise = 6
    }

    /// <summary>
    /// The test patterns that fill the gaps in the video; the values are those of the GStreamer videotestsrc "pattern" property.
    /// </summary>
    public enum VideoTestPattern
    {
        /// <summary>
        /// A black picture.
        /// </summary>
        Black = 2,

        /// <summary>
        /// A checkerboard of 8 by 8 pixel squares.
        /// </summary>
        Checkerboard = 10
    }
}
