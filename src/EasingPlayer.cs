/*
 * Plays an easing playlist against an accumulated clock. Start, Stop and TogglePause only flip
 * IsPlaying, and ResetAndStart also rewinds the clock to zero. Each Play call advances the clock
 * by the given seconds when playing. It then evaluates the playlist at that time and stores the
 * eased value and both durations.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Numerics;
using Carbon.Presentation.Data;
using JetBrains.Annotations;

namespace Carbon.Presentation
{
    [PublicAPI]
    public class EasingPlayer
    {
        [ExternalSource]
        public float PlaylistDuration { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        [ExternalSource]
        public float SingleLoopDuration { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        [ExternalSource]
        public bool IsPlaying { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public float EasedValue { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public float ElapsedTime { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        private readonly EasingPlaylistAttributes mPlaylist;
        /// <summary>
        /// Passed by ref to the easing call, so whatever array that call leaves here is handed back
        /// on the next Play.
        /// </summary>
        private Easing<float>.Parameters[] mEasingParameters;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EasingPlayer(EasingPlaylistAttributes playlist)
        {
            mPlaylist = playlist;
        }

        [ExternalSource]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetAndStart()
        {
            Start();

            ElapsedTime = 0;
        }

        [ExternalSource]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start()
        {
            IsPlaying = true;
        }

        [ExternalSource]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {
            IsPlaying = false;
        }

        [ExternalSource]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TogglePause()
        {
            IsPlaying = !IsPlaying;
        }

        [ExternalSource]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Play(float elapsedTimeSec)
        {
            // A NaN or infinite step returns false and leaves the clock, eased value and durations
            // unchanged.
            if (!IsValidTime(elapsedTimeSec)) { return false; }

            if (IsPlaying)
            {
                // While paused the clock holds still, but the playlist is still evaluated below,
                // so EasedValue stays current. Example: with the clock at 1.5, Play(0.25) gives
                // 1.75 when playing and stays at 1.5 when paused.
                ElapsedTime = unchecked(ElapsedTime + elapsedTimeSec);
            }

            bool updated = Easing<float>.TryUpdateEasingFromPlaylist(mPlaylist.Playlist, 0f, ElapsedTime, TimingMode.Normalized, ref mEasingParameters, out float easedValue, out float totalDuration, out float singleLoopDuration);
            
            EasedValue = easedValue;
            PlaylistDuration = totalDuration;
            SingleLoopDuration = singleLoopDuration;

            // The result is the easing call's own return value, not whether the clock moved.
            return updated;
        }

        private static bool IsValidTime(float time) => !float.IsNaN(time) && !float.IsInfinity(time);
    }
}
