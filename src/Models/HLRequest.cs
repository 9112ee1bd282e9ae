/*
 * Holds a request's identifier and four timestamps, together with string constants naming these
 * and other request attributes. The class has no methods, so callers must pair each constant with
 * a value themselves.
 */
using HotlineCore.Models;
using System;

namespace HotlineCore.Models
{
    public class HLRequest
    {
        /// <summary>
        /// Because these are const, their strings are copied into calling code at compile time, and
        /// changing one requires rebuilding those callers.
        /// </summary>
        public const string FN_REQUEST_ID = "yeucau_id";
        public const string FN_DEPARTMENT_ID = "donvi_id";
        public const string FN_CATEGORY_ID = "linhvuc_id";
        public const string FN_CONTENT = "yeucau_noidung";
        public const string FN_LEVEL = "capdo_id";
        public const string FN_FORM_ID = "hinhthuc_id";
        public const string FN_CHANNEL_ID = "kenhtn_id";
        public const string FN_TYPE_ID = "loai_yc";
        public const string FN_SENDER_NAME = "nguoigoi_ten";
        public const string FN_SENDER_PHONE = "nguoigoi_sdt";
        public const string FN_SENDER_TYPE_ID = "doituong_id";
        public const string FN_USER_1_ID = "nguoidung_c1_id";
        public const string FN_USER_2_ID = "nguoidung_c2_id";
        public const string FN_USER_3_ID = "nguoidung_c3_id";
        public const string FN_STATUS_ID = "trangthai_id";
        public const string FN_PCONTENT_1 = "noidung_c1_xuly";
        public const string FN_PCONTENT_2 = "noidung_c2_xuly";
        public const string FN_PCONTENT_3 = "noidung_c3_xuly";
        public const string FN_RECEIVE_TIME = "tgian_tiepnhan";
        public const string FN_C2_FROM_TIME = "tgian_c2_xuly_tu";
        public const string FN_C2_TO_TIME = "tgian_c2_xuly_den";
        public const string FN_C3_TO_TIME = "tgian_c3_xuly_den";
        public const string FN_C1_PTIME = "tgian_c1_xuly";
        public const string FN_C2_PTIME = "tgian_c2_xuly";
        public const string FN_C3_PTIME = "tgian_c3_xuly";
        public const string FN_C4_PTIME = "tgian_c4_xuly";
        /// <summary>
        /// The string field requestID is null until it is assigned.
        /// </summary>
        public string requestID;
        /// <summary>
        /// Each DateTime field carries the same name as a constant's string; FN_RECEIVE_TIME, for
        /// example, is "tgian_tiepnhan". Because DateTime is a struct, an unset field holds
        /// DateTime.MinValue rather than null.
        /// </summary>
        public System.DateTime tgian_tiepnhan;
        public System.DateTime tgian_c2_xuly_tu;
        public System.DateTime tgian_c2_xuly_den;
        public System.DateTime tgian_c3_xuly_den;
    }
}
