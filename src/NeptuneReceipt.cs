namespace MelveDex.Plugin.Pax.Hardware.COM
{
    /// <summary>
    /// One receipt line as the printer takes it.
    /// </summary>
    internal class NeptuneReceipt
    {
        public string Line { get; set; }
        public FontSize FontSize { get; set; }
        public bool Bold { get; set; }
        public TextAlign Align { get; set; }
    }
}
