/*
 * Holds one department's id, name, parent department, level and used flag, each with its column
 * name, plus email, address and phone, which have no column name and start as empty strings.
 */
namespace HotlineCore.Models
{

    public class HLDepartment
    {
        public static string FN_DEPARTMENT_ID = "donvi_id";
        public static string FN_NAME = "donvi_ten";
        public static string FN_PARENT_DEPT_ID = "donvi_cha_id";
        public static string FN_USED = "su_dung";
        public static string FN_LEVEL = "capdo_id";

        public int id;
        public string name;
        public int parentDeptID = 0;
        public int procLevel = 0;
        public int used = 1;

        public string email = "";
        public string address = "";
        public string phone = "";
    }

}
