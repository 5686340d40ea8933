/*
 * Describes easing animation as data. Each EasingAttributes holds a function, start and end values
 * and a duration in seconds. EasingPlaylistAttributes orders several of these in an array and adds
 * a loop mode. Neither class evaluates anything; they only store values for readers to use.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics;
using System.Runtime.CompilerServices;

namespace Carbon.Presentation.Data
{
    /// <summary>
    /// Not marked AttributeType and not derived from ObjectBase. In this file it appears only as an
    /// element of EasingPlaylistAttributes.Playlist.
    /// </summary>
    public sealed class EasingAttributes
    {
        private Easing<float>.EasingFunction m_Easing;
        [PropertyMetadata(true, "Function", "Easing", "Easing function")]
        public Easing<float>.EasingFunction Function
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_Easing;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_Easing = value;
        }

        /// <summary>
        /// Start, End and Duration all default to 0 until set, which gives an entry with no range
        /// and no length.
        /// </summary>
        private float m_Start;
        [PropertyMetadata(true, "Start", "Easing", "Start value")]
        public float Start
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_Start;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_Start = value;
        }

        private float m_End;
        [PropertyMetadata(true, "End", "Easing", "End value")]
        public float End
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_End;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_End = value;
        }

        private float m_Duration;
        [PropertyMetadata(true, "Duration", "Easing", "Easing duration (in seconds)")]
        public float Duration
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_Duration;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_Duration = value;
        }
    }

    [AttributeType]
    public sealed class EasingPlaylistAttributes : ObjectBase
    {
        /// <summary>
        /// RunOnce is the first member and so has the value 0. That makes it the loop mode of any
        /// playlist whose Loop was never set.
        /// </summary>
        public enum PlayLoop
        {
            RunOnce,
            Repeat,
            PingPongOnce,
            PingPongRepeat,
        }

        private PlayLoop m_PlayLoop;
        [PropertyMetadata(true, "Loop", "Easing", "Play looping option")]
        public PlayLoop Loop
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_PlayLoop;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_PlayLoop = value;
        }

        /// <summary>
        /// Null until assigned, since no initialiser creates the array.
        /// </summary>
        private EasingAttributes[] m_Playlist;
        [PropertyMetadata(true, "Playlist", "Easing", "Easing functions to play")]
        public EasingAttributes[] Playlist
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_Playlist;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_Playlist = value;
        }
    }
}
