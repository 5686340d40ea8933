namespace Carbon.Presentation
{
    /// <summary>
    /// Lets callers reset the fog texture without depending on the camera type.
    /// </summary>
    public interface IFogOfWarCamera
    {
        void ClearFogOfWarTexture();
    }
}
