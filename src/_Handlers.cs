/*
 * Declares two delegate signatures, both taking a sender and SelectedColorEventArgs.
 */
namespace UnderGradFlash
{
    public delegate void SelectedColorChangedHandler(object sender, SelectedColorEventArgs e);
    public delegate void SelectedColorChangingHandler(object sender, SelectedColorEventArgs e);
}
