/*
 * Holds one constant relative request path for the chip information export.
 */
namespace brireria.Core.Program.Protocol
{
    public static class ProgramRequestUrl
    {

        #region 设备规格书版本列表(兼容ssp设备)
        public const string CBBSPECURL = "/Admin/ChipInfo/exportChipInfo";
        #endregion
    }
}
