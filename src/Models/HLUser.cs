/*
 * Holds one user account: id, login id, display name, password, level, department and manager
 * flag, each with its column name; these names are const, so unlike the other models they can
 * appear in switch cases and attribute arguments.
 */
namespace HotlineCore.Models
{

    public class HLUser
    {
        public const string FN_ID = "id";
        public const string FN_ACC_ID = "nguoidung_id";
        public const string FN_ACC_PASS = "matkhau";
        public const string FN_ACC_NAME = "nguoidung_ten";
        public const string FN_LEVEL = "capdo_id";
        public const string FN_DEPARTMENT_ID = "donvi_id";
        public const string FN_IS_MANAGER = "lanhdao";


        public int Id;
        public string AccID;
        public string AccName;
        public string AccPass;
        public int Level;
        public int DepartmentID;
        public int IsManager;
    }
}
