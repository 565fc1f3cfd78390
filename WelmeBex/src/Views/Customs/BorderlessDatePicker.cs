/*
 * Subclass of DatePicker that adds no members and only gives the picker a distinct type.
 */
using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    public class BorderlessDatePicker : DatePicker
    {
       
    }
}
