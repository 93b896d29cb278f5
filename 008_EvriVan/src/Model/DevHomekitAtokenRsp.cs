/*
 * BaseResponse extended with a single boolean result flag.
 */
using System;

namespace EvriVan.Model
{
    public class DevHomekitAtokenRsp:BaseResponse
    {
        public Boolean result { get; set; }
    }
}
