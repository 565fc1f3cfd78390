/*
 * An Entry subclass that only carries a border colour as a hex string and a stroke width
 * defaulting to 5; it adds no behaviour of its own.
 */
using Xamarin.Forms;
using WelmeBex.ViewModels;

namespace WelmeBex.Views.Customs
{
    /// <summary>
    /// Border Entry 
    /// </summary>
    public class BorderEntry : Entry
    {
        public string BorderEntryColorHex;

        public int StrokekWidth = 5;

        public BorderEntry() : base()
        {

        }
    }
}
