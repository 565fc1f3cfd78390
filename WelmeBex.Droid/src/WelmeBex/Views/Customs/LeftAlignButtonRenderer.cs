/*
 * Android renderer for LeftAlignButton. When a new element is attached and the native button
 * exists, it replaces the native left padding with the element's LeftPadding value and aligns the
 * text to the left and vertically centered. The other padding sides keep their native values.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using WelmeBex.Views.Customs;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;


[assembly: ExportRenderer(typeof(LeftAlignButton), typeof(WelmeBex.Views.Customs.LeftAlignButtonRenderer))]
namespace WelmeBex.Views.Customs
{
    public class LeftAlignButtonRenderer : ButtonRenderer
    {

        #region コンストラクタ

        public LeftAlignButtonRenderer()
        {
        }

        #endregion

        #region メソッド
        #region イベント
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            Android.Widget.Button button = Control;
            LeftAlignButton leftBtn = null;

            // Control or NewElement can be null, for example when the element is detached, so the
            // settings apply only when both are present.
            if (e.NewElement != null && button != null)
            {
                leftBtn = (LeftAlignButton)e.NewElement;
                button.SetPadding(leftBtn.LeftPadding, button.PaddingTop, button.PaddingRight, button.PaddingBottom);
                button.Gravity=Android.Views.GravityFlags.CenterVertical| Android.Views.GravityFlags.Left;
            }
        }
        #endregion


        #endregion
    }
}
