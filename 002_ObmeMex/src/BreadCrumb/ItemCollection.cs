/*
 * Serializes the collection for the breadcrumb cookie by joining each item's GetItem text with
 * '!'. For example, "4^12" and "4^30" become "4^12!4^30", and an empty collection gives "".
 */
using System.Text;
using VerticalPlatform.Core.Collections;

namespace ObmeMex.BreadCrumb {
    public class ItemCollection : Collection<Item> {
        public string GetItems() {
            StringBuilder sb = new StringBuilder();

            foreach (Item item in Items) {
                sb.Append(item.GetItem());
                sb.Append('!');
            }

            if (sb.Length > 0) {
                sb.Remove(sb.Length - 1, 1);
            }

            return sb.ToString();
        }
    }
}
