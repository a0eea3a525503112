/*
 * Describes installed memory as a summary, made of total-size text and a module count, plus a list
 * of per-slot MemoryModule entries. Every property writes through the base class's SetField.
 */
namespace HWiNFO_Monitor.Models.Hardware
{
    public class MemoryInfo : ObservableObject
    {
        private string _totalSize = string.Empty;
        /// <summary>
        /// Is set independently of Modules, and nothing here keeps it equal to Modules.Count.
        /// </summary>
        private int _memCounts;
        private List<MemoryModule> _modules = new List<MemoryModule>();

        public string TotalSize { get => _totalSize; set => SetField(ref _totalSize, value); }
        public int MemCounts { get => _memCounts; set => SetField(ref _memCounts, value); }
        /// <summary>
        /// Only replacing the whole list goes through SetField; calling Add or Remove on the
        /// existing list changes its contents without calling this setter.
        /// </summary>
        public List<MemoryModule> Modules { get => _modules; set => SetField(ref _modules, value); }
    }

    public class MemoryModule : ObservableObject
    {
        private string _slotNumber = string.Empty;
        private string _manufacturer = string.Empty;
        private string _size = string.Empty;
        private string _type = string.Empty;
        private string _speed = string.Empty;

        public string SlotNumber { get => _slotNumber; set => SetField(ref _slotNumber, value); }
        public string Manufacturer { get => _manufacturer; set => SetField(ref _manufacturer, value); }
        public string Size { get => _size; set => SetField(ref _size, value); }
        public string Type { get => _type; set => SetField(ref _type, value); }
        public string Speed { get => _speed; set => SetField(ref _speed, value); }
    }
}
