/*
 * Interface languages; CHINESE is 0 and ENGLISH is explicitly 1.
 */
namespace Calrebex.IndependentAuthorize.MessageCodes
{
    public enum LANGUAGE
    {
        CHINESE,
        ENGLISH = 1
    }
}
