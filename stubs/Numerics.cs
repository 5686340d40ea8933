// Stand-in for the game engine (not part of this project): fixed-point numbers, vectors, easing, grids, metrics,
// pools, services and debugging. Only the members the presentation code, the example and the tests call.
using System;
using Carbon.Core.Entities;
using Carbon.Presentation;
using Carbon.Presentation.Data;

namespace Carbon.Core.Numerics.Q64
{
    /// <summary>Q32.32 fixed-point number.</summary>
    public readonly struct Real : IEquatable<Real>
    {
        private const int kFractionBits = 32;
        private readonly long mRaw;
        private Real(long raw) { mRaw = raw; }

        public static readonly Real Zero = new Real(0);
        public static readonly Real One = new Real(1L << kFractionBits);

        public static implicit operator Real(int value) => new Real((long)value << kFractionBits);
        public static explicit operator Real(double value) => new Real((long)System.Math.Round(value * (1L << kFractionBits)));
        public static Real operator +(Real a, Real b) => new Real(a.mRaw + b.mRaw);

        /// <summary>Rounds half away from zero to a whole number.</summary>
        internal Real RoundToWhole()
        {
            const long half = 1L << (kFractionBits - 1);
            long whole = (System.Math.Abs(mRaw) + half) >> kFractionBits << kFractionBits;
            return new Real(mRaw < 0 ? -whole : whole);
        }

        public bool Equals(Real other) => mRaw == other.mRaw;
        public override bool Equals(object obj) => obj is Real other && Equals(other);
        public override int GetHashCode() => mRaw.GetHashCode();
    }

    public static class Math
    {
        public static Real Round(Real value) => value.RoundToWhole();
    }

    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public Core.Math.Point2D XZ => new Core.Math.Point2D(X, Z);
    }
}

namespace Carbon.Core.Numerics
{
    public enum TimingMode { Normalized }

    public static class Easing<T>
    {
        public enum EasingFunction { Linear, QuadIn }

        public struct Parameters
        {
            public EasingFunction Function;
            public float Start, End, Duration;
        }

        /// <summary>
        /// Evaluates the playlist's segments one after another at the given time (clamped to the playlist), caching
        /// their parameters. Fails for an empty playlist.
        /// </summary>
        public static bool TryUpdateEasingFromPlaylist(EasingAttributes[] playlist, float startOffset, float time, TimingMode timingMode,
            ref Parameters[] parameters, out T easedValue, out float totalDuration, out float singleLoopDuration)
        {
            easedValue = default;
            totalDuration = singleLoopDuration = 0f;
            if (playlist == null || playlist.Length == 0)
                return false;

            if (parameters == null || parameters.Length != playlist.Length)
                parameters = new Parameters[playlist.Length];
            for (int i = 0; i < playlist.Length; i++)
            {
                parameters[i] = new Parameters { Function = (EasingFunction)(int)playlist[i].Function, Start = playlist[i].Start, End = playlist[i].End, Duration = playlist[i].Duration };
                singleLoopDuration += playlist[i].Duration;
            }
            totalDuration = singleLoopDuration;

            float local = System.Math.Max(0f, time - startOffset);
            Parameters segment = parameters[parameters.Length - 1];
            float progress = 1f;
            foreach (Parameters candidate in parameters)
            {
                if (local < candidate.Duration)
                {
                    segment = candidate;
                    progress = local / candidate.Duration;
                    break;
                }
                local -= candidate.Duration;
            }

            float eased = segment.Function switch
            {
                EasingFunction.QuadIn => progress * progress,
                _ => progress,
            };
            easedValue = (T)(object)(segment.Start + (segment.End - segment.Start) * eased);
            return true;
        }
    }
}

namespace Carbon.Core.Metrics
{
    public sealed class Measure { }
}

namespace Carbon.Core.Grid
{
    public struct GridCellID { }

    public sealed class InfluenceMapSharedData
    {
        public Entity<Pres> Owner;
    }

    public sealed class InfluenceMap<T>
    {
        public InfluenceMapSharedData SharedData = new InfluenceMapSharedData();
    }
}

namespace Carbon.Core.Pooling
{
    public sealed class PoolManager { }
}

namespace Carbon.Core.Services
{
    public interface IUse<T>
    {
        void Bind(T service);
        void Unbind(T service);
    }

    public interface ISetUp
    {
        void SetUp();
        void TearDown();
    }
}

namespace Carbon.Core.Debugging
{
    public static class Debugger
    {
        public static void AssertTrue(bool condition, string message)
        {
            if (!condition) throw new InvalidOperationException(message);
        }

        public static void AssertNotNull(object value, string message) => AssertTrue(value != null, message);
    }
}
