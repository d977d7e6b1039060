// Stand-in for the maker's NasScanManager library: the description of a device found on the
// network, from which NasVM takes its name, address and model.
namespace NasScanManager
{
    public class NasInfo
    {
        public string ServerName { get; set; }
        public string Address { get; set; }
        public string Model { get; set; }
    }
}
