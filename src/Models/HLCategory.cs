/*
 * Holds one category's id and name, with the column names they map to.
 */
namespace HotlineCore.Models
{
    public class HLCategory
    {
        public static string FN_CATEGORY_ID = "linhvuc_id";
        public static string FN_NAME = "linhvuc_ten";

        public int id;
        public string name;
    }


}
