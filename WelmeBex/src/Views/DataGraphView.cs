/*
 * Declares ColumnSelectedHandle, a delegate type that receives one GraphDatatPoint and returns
 * nothing.
 */
using WelmeBex.Models;
using Xamarin.Forms;
using WelmeBex.Utils;

namespace WelmeBex.Views
{
    public delegate void ColumnSelectedHandle(GraphDatatPoint data);
}
