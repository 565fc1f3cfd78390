/*
 * Carries the tapped item and its position to ExtendedScrollView's ItemClick command.
 */
namespace WelmeBex.Views.Customs
{
    public class ScrollItemArgs
    {
        public object Sender { get; set; }
        public int Index { get; set; }
    }
}
