// Stand-in for the Panuon.UI.Silver package (not served): the icon kind 008 passes to its notice helper.
namespace Panuon.UI.Silver
{
    public enum MessageBoxIcon
    {
        None,
        Info,
        Question,
        Warning,
        Error,
        Success
    }
}
