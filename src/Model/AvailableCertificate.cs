/*
 * Data shape for a certificate: description, path and an integer availability flag.
 */
namespace norvinia.Model
{
    public class AvailableCertificate
    {
        public string Description { get; set; }
        public string Path { get; set; }
        public int IsAvailable { get; set; }
    }
}
