/*
 * Names two presentation lifetime points, each with an explicit numeric value.
 */
namespace Carbon.Presentation
{
    public enum PresLifetimeStage
    {
        PostSetup = 30,
        PreTeardown = 50
    }
}
