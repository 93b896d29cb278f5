/*
 * Declares no members; it carries only BurnResultModel's code and message fields.
 */
namespace Calrebex.BurnCollection.Model
{
    public class UpgradeResultModel : BurnResultModel
    {
    }
}
