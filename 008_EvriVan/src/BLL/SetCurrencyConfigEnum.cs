
/*
 * Declares a one-member enum, SPInfo, as a configuration selector.
 */
namespace EvriVan.BLL
{
    public enum SetCurrencyConfigEnum
    {
        SPInfo,
    }
}
