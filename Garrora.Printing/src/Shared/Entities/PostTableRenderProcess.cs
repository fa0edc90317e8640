/*
 * After table rows are rendered, collects values from a range of bound rows and writes them into a
 * text entity on the same page. Invoke looks the target up by ID and checks rows start through
 * start+length-1. For each row whose MatchProperty value, as a string, equals MatchValue, it keeps
 * the TargetValueProperty value.
 */
using Garrora.Printing.Binding;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Printing.Shared.Entities
{
    public class PostTableRenderProcess
    {
        public string MatchProperty { get; set; }
        public string MatchValue { get; set; }
        public string TargetControlID { get; set; }
        public string TargetValueProperty { get; set; }

        public void Invoke(TableEntity table, PageEntity currentPage, TemplateListBinder bindingData, int start, int length)
        {
            Entity target = currentPage.FindByID(this.TargetControlID, currentPage);

            if (target != null)
            {
                List<string> codes = new List<string>();

                for (int i = start; i < start + length; i++)
                {
                    object matchVal = bindingData.GetValue(MatchProperty, i, null);
                    object targetVal = bindingData.GetValue(TargetValueProperty, i, null);

                    // Example: match values A, B, A with target values x, y, z and a MatchValue of
                    // A give the text x,z. No matches, including a length of 0, give an empty
                    // string.
                    if (matchVal != null && matchVal.ToString() == MatchValue)
                    {
                        if (targetVal != null)
                        {
                            codes.Add(targetVal.ToString());
                        }
                    }
                }

                if (target is TextEntity)
                {
                    (target as TextEntity).Text = string.Join(",", codes);
                }

            }
        }
    }
}
