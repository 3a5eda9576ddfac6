namespace BrisaNex.DataModel
{
    /// <summary>
    /// One entry of the settings dialog's DynDNS interval list: the display text and the minutes.
    /// </summary>
    public class TInterval
    {
        public TInterval(string name, int value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public int Value { get; }
    }
}
