/*
 * Converts TRANG_THAI_YEU_CAU, CAP_DO_YEU_CAU, HUONG_GIAO_PHIEU and DON_VI_MAC_DINH values to
 * their underlying integers. Each has a plain form and an int? form, so the value can go straight
 * into either kind of field.
 */
using System.Runtime.CompilerServices;

namespace HotlineCore
{
    public class Constant
    {
        /// <summary>
        /// Never returns null: the cast always yields a number, and an enum value with no named
        /// member still converts to its raw integer.
        /// </summary>
        public static int? layTrangThaiYeuCauNullable(TRANG_THAI_YEU_CAU trangThaiYeuCau)
        {
            return (int) trangThaiYeuCau;
        }

        public static int layTrangThaiYeuCau(TRANG_THAI_YEU_CAU trangThaiYeuCau)
        {
            return (int)trangThaiYeuCau;
        }

        public static int? layCapDoYeuCauNullable(CAP_DO_YEU_CAU capDoYeuCau)
        {
            return (int)capDoYeuCau;
        }

        public static int layCapDoYeuCau(CAP_DO_YEU_CAU capDoYeuCau)
        {
            return (int)capDoYeuCau;
        }

        public static int? layHuongGiaoPhieuNullable(HUONG_GIAO_PHIEU huongGiaoPhieu)
        {
            return (int)huongGiaoPhieu;
        }

        public static int layHuongGiaoPhieu(HUONG_GIAO_PHIEU huongGiaoPhieu)
        {
            return (int)huongGiaoPhieu;
        }

        /// <summary>
        /// Same number as layDonVi, wrapped as a non-null int?.
        /// </summary>
        public static int? layDonViNullable(DON_VI_MAC_DINH donVi)
        {
            return (int) donVi;
        }

        public static int layDonVi(DON_VI_MAC_DINH donVi)
        {
            return (int) donVi;
        }
    }
}
