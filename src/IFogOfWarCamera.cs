using Carbon.Simulation;

namespace Carbon.Presentation
{
    /// <summary>
    /// Lets callers reset the fog texture and set its memory colours and player configuration
    /// without depending on the camera type.
    /// </summary>
    public interface IFogOfWarCamera
    {
        void ClearFogOfWarTexture();
        void SetMemoryColorDefault(SpotState spotState);
        void SetMemoryColorChanged(SpotState spotState);
        /// <summary>
        /// Configures the camera for the local player and returns the sub-state now in effect.
        /// </summary>
        SpottedSubState SetConfigurationAsPlayer();
    }
}
