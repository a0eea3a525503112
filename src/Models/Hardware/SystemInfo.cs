/*
 * Keeps the computer name, brand and OS text, each starting empty; CommProtocolService sends
 * ComputerName to the display as the PC name field.
 */
namespace HWiNFO_Monitor.Models.Hardware
{
    public class SystemInfo : ObservableObject
    {
        private string _computerName = string.Empty;
        private string _brand = string.Empty;
        private string _os = string.Empty;

        public string ComputerName { get => _computerName; set => SetField(ref _computerName, value); }
        public string Brand { get => _brand; set => SetField(ref _brand, value); }
        public string Os { get => _os; set => SetField(ref _os, value); }
    }
}
