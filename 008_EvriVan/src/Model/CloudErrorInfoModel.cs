/*
 * Wraps a cloud error reply whose result property holds an ErrorResult.
 */
using Newtonsoft.Json;

namespace EvriVan.Model
{

    public class CloudErrorInfoModel
    {
        public ErrorResult result { get; set; }
    }
}
