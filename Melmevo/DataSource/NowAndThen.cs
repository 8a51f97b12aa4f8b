namespace Melmevo.DataSource
{
    /// <summary>
    /// One channel's value at the current sample and at the sample before it.
    /// </summary>
    public struct DataNowAndThen
    {
        public DataNowAndThen(double now, double then)
        {
            this.Now = now;
            this.Then = then;
        }

        public double Now { get; }

        public double Then { get; }

        /// <summary>
        /// The value the fraction of the way from the previous sample to the current one.
        /// </summary>
        public double At(double fraction)
        {
            return this.Then + (this.Now - this.Then) * fraction;
        }
    }

    /// <summary>
    /// A pair of sample indices: the current one and the one before it.
    /// </summary>
    public struct IndexNowAndThen
    {
        public IndexNowAndThen(int now, int old)
        {
            this.Now = now;
            this.Old = old;
        }

        public int Now { get; }

        public int Old { get; }
    }
}
