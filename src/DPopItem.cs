/*
 * Board cell; its X, Y and Color come from Love.Base.DItemBase.
 */
namespace Love.Pop
{
    public class DPopItem : Love.Base.DItemBase
    {
    }
}
