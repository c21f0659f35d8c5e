/*
 * Names four drag edges, each a distinct bit so values combine.
 */
namespace UnderGradFlash
{
    public enum DragDirection
    {
        Top     = 0x0001,
        Left    = 0x0002,
        Right   = 0x0004,
        Bottom  = 0x0008
    }
}
