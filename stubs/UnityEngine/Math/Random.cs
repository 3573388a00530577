// Stand-in for UnityEngine.Random (the engine's shared random generator, seedable, xorshift128).
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            public uint s0;
            public uint s1;
            public uint s2;
            public uint s3;
        }

        /// <summary>
        /// The state is seeded once from the tick count, and this stub has no InitState or state
        /// property to reseed it, while Unity's Random offers both.
        /// </summary>
        private static State m_State = Seeded(Environment.TickCount);

        private static State Seeded(int seed)
        {
            State s = new State();
            s.s0 = (uint)seed;
            s.s1 = unchecked(1812433253u * (s.s0 ^ (s.s0 >> 30)) + 1u);
            s.s2 = unchecked(1812433253u * (s.s1 ^ (s.s1 >> 30)) + 2u);
            s.s3 = unchecked(1812433253u * (s.s2 ^ (s.s2 >> 30)) + 3u);
            return s;
        }

        private static uint Next()
        {
            uint t = m_State.s0 ^ (m_State.s0 << 11);
            m_State.s0 = m_State.s1;
            m_State.s1 = m_State.s2;
            m_State.s2 = m_State.s3;
            m_State.s3 = m_State.s3 ^ (m_State.s3 >> 19) ^ t ^ (t >> 8);
            return m_State.s3;
        }

        // 0 and 1 both possible
        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        // both ends inclusive
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // max exclusive; equal bounds give min, reversed bounds count down from min
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
                return minInclusive;
            long span = Math.Abs((long)maxExclusive - minInclusive);
            long step = Next() % span;
            return (int)(minInclusive < maxExclusive ? minInclusive + step : minInclusive - step);
        }
    }
}
