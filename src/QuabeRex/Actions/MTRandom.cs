namespace QuabeRex.Actions
{
    /// <summary>The game's own random numbers: one fixed-seed sequence, so a run repeats.</summary>
    public static class MTRandom
    {
        private const int SEED = 20161117;
        private static readonly System.Random _random = new System.Random(SEED);

        public static int Next() { return _random.Next(); }

        /// <summary>0 to max - 1.</summary>
        public static int Next(int max) { return _random.Next(max); }

        /// <summary>0 (inclusive) to 1 (exclusive).</summary>
        public static float NextDouble() { return (float)_random.NextDouble(); }

        /// <summary>min to max, both inclusive; min when max is below it.</summary>
        public static int GetRandomInt(int min, int max)
        {
            return max <= min ? min : (int)(min + (long)(_random.NextDouble() * ((long)max - min + 1)));
        }

        /// <summary>min (inclusive) to max (exclusive).</summary>
        public static float GetRandomFloat(float min, float max)
        {
            return min + (float)_random.NextDouble() * (max - min);
        }
    }
}
