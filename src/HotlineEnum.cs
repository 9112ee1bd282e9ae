/*
 * Groups the integer codes used across HotlineCore into seven enums. Every member has an explicit
 * value, so its number stays fixed whatever its position in the declaration. Several value sets
 * have gaps or jumps, so neighbouring members need not differ by one.
 */
namespace HotlineCore
{
    public enum YEU_CAU_LOG_ACTION
    {
        CREATE = 1,
        UPDATE = 12,
        UPDATE_SAI_DON_VI = 22,
        UPDATE_DANG_PHOI_HOP = 32,
        UPDATE_ATTACH_FILE = 40,
        UPDATE_DETACH_FILE = 41,
        UPDATE_KET_QUA_TRA_LOI_NGUOI_DAN = 60,
        UPDATE_DA_XEM = 932,
        UPDATE_TU_DONG_CHUYEN_CAP_DO_4 = 942,
        UPDATE_TU_DONG_CHUYEN_CAP_DO_3 = 952,
        UPDATE_CHUYEN_DON_VI = 962,
        UPDATE_CHUYEN_CAP_DO_DUOI = 972,
        UPDATE_CHUYEN_CAP_DO_TREN = 982,
        UPDATE_DA_XU_LY = 992,
        /// <summary>
        /// DELETE is declared last but still equals 3, because it has an explicit value rather than
        /// following on from UPDATE_DA_XU_LY.
        /// </summary>
        DELETE = 3
    }
    public enum SESSION_MAC_DINH
    {
        SESSION_USER = 1
    }
    public enum DON_VI_MAC_DINH
    {
        DON_VI_UY_BAN_NHAN_DAN = 1,
        DON_VI_DIEN_THOAI_VIEN = 2,
        DON_VI_KIEM_SOAT_THU_TUC_HANH_CHINH = 42,
        DON_VI_BAN_HANH_DONG_DOANH_NGHIEP = 10000,
        /// <summary>
        /// int.MaxValue is 2147483647, so no other member of this enum, and no int at all, can be
        /// larger.
        /// </summary>
        DON_VI_NGUOI_DAN = int.MaxValue
    }
    public enum CAP_DO_YEU_CAU
    {
        DIEN_THOAI_VIEN = 1,    // Cấp độ 1
        CHUYEN_VIEN_BAN_NGANH = 2,    // Cấp độ 2
        LANH_DAO_BAN_NGANH = 3,    // Cấp độ 3
        LANH_DAO_UY_BAN_NHAN_DAN = 4   // Cấp độ 4
    }
    public enum HUONG_GIAO_PHIEU
    {
        XU_LY_CAP_DO_1 = 1,
        CHUYEN_CAP_DON_VI_XU_LY = 2,
        TRA_PHIEU_DON_VI_XU_LY_CAP_DO_1 = 3,
        PHOI_HOP_DON_VI_XU_LY = 4,
        HOAN_CONG = 5,
        HUY = 6
    }
    public enum TRANG_THAI_YEU_CAU
    {
        /// <summary>
        /// Zero makes NONE the default(TRANG_THAI_YEU_CAU), which is what an unassigned field of
        /// this type holds.
        /// </summary>
        NONE = 0,
        DANG_XU_LY = 1,
        SAI_DON_VI = 2,
        DANG_PHOI_HOP_XU_LY = 3,
        CHUYEN_DON_VI = 96,
        CHUYEN_CAP_DO_DUOI = 97,
        CHUYEN_CAP_DO_TREN = 98,
        DA_XU_LY = 99,
        DA_THONG_BAO_KQ_NGUOI_DAN = 100
    }
    public enum VAI_TRO_MAC_DINH
    {
        /// <summary>
        /// As with the status enum, NONE is zero and so is the default value of an unassigned
        /// VAI_TRO_MAC_DINH.
        /// </summary>
        NONE = 0,
        XU_LY_CAP_DO_1 = 1,
        CAP_DO_2 = 2,
        CAP_DO_3 = 3,
        CAP_DO_4 = 4,
        CAP_DO_TRA_LOI_NGUOI_DAN = 5,
        GIAM_SAT = 10,
        ADMIN_READ_ONLY = 98,
        ADMIN = 99
    }
}
