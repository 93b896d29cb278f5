/*
 * Holds five request and response objects together as public fields, with no logic of its own.
 */
using EvriVan.Model;

namespace EvriVan.ModuleType.SubG.Model
{
    internal class SubGZAuthorizeParam
    {
        public EnterTestModeReq EnterTestModeReq;
        public EnterTestModeRsp EnterTestModeRsp;
        public PIDReq PIDReq;
        public MACRsp MACRsp;
        public EvriVan.Model.AuthModelRsp AuthModelRsp;
    }
}
