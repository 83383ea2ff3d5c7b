/*
 * Label/value pair implementing IItem; Set assigns both, and each defaults to an empty string.
 */
namespace AppV_Manage
{
    public class ItemLV : IItem
    {
        public string Label { get; set; }
        public string Value { get; set; }

        public void Set(string l="",string v = "")
        {
            Label = l;
            Value = v;
        }

        
    }
}
