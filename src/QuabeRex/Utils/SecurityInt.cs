using System;

namespace QuabeRex.Utils
{
    /// <summary>An int kept in memory only XOR-masked with a per-instance random mask.</summary>
    public class SecurityInt
    {
        private static readonly Random _seed = new Random();
        private int _mask;
        private int _masked;

        public SecurityInt(int value)
        {
            lock (_seed) _mask = _seed.Next(int.MinValue, int.MaxValue);
            Value = value;
        }

        public int Value
        {
            get { return _masked ^ _mask; }
            set { _masked = value ^ _mask; }
        }
    }
}
