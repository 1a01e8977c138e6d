namespace acServerManager.Models
{
    /// <summary>
    /// An item of a ComboBox: the text it shows and the number written to the ini file.
    /// </summary>
    public class ComboItemShort
    {
        public string ItemText { get; private set; }
        public short ItemValue { get; private set; }

        public ComboItemShort(string itemText, short itemValue)
        {
            ItemText = itemText;
            ItemValue = itemValue;
        }
    }
}
