namespace DlnaApplication.View.Controls
{
    /// <summary>
    /// Play state shown by the sharing controls. The values are the renderer states the
    /// engine reports (MediaSharing.RenderState), so a reported state can be cast to it.
    /// </summary>
    public enum RendererState
    {
        Stopped = 1,
        Playing = 2,
        Transitioning = 3,
        Paused = 4
    }
}
