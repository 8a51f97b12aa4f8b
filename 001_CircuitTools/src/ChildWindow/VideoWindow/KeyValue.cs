namespace CircuitTools
{
    /// <summary>
    /// A video's data paired with the index of its channel.
    /// </summary>
    /// <typeparam name="TKey">The type of the video data.</typeparam>
    /// <typeparam name="TValue">The type of the index.</typeparam>
    public class KeyValue<TKey, TValue>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="videoData">The video's data.</param>
        /// <param name="index">The index of its channel.</param>
        public KeyValue(TKey videoData, TValue index)
        {
            // Both values are fixed here. The pair carries an array slot's index through a LINQ
            // query, so the index survives FirstOrDefault.
            VideoData = videoData;
            Index = index;
        }

        /// <summary>
        /// The video's data.
        /// </summary>
        public TKey VideoData { get; }

        /// <summary>
        /// The index of its channel.
        /// </summary>
        public TValue Index { get; }
    }
}
