/*
 * Plain position and size values with no behaviour of their own.
 */
namespace WelmeBex.Models
{
    public class TutorialInformation
    {
        public TutorialInformation()
        {
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
