/*
 * A view holding two bindable properties, a sequence of tutorial information items and a tutorial
 * status, with no drawing or behavior of its own. Both property-changed callbacks are empty, so
 * setting either value only stores it for bindings and readers of the view.
 */
using Xamarin.Forms;
using System.Collections;
using System.Collections.Generic;
using WelmeBex.Models;
using WelmeBex.Utils;
namespace WelmeBex.Views.Customs
{
    public class TutorialView : View
    {
        /// <summary>
        /// One-way bindable property with a null default, registered with IEnumerable as its value
        /// type.
        /// </summary>
        public static readonly BindableProperty InformationsProperty =
            BindableProperty.Create<TutorialView, IEnumerable>(
                p => p.Informations,
                null, BindingMode.OneWay, null,
                (view, mOld, mNew) =>
                {

                });


        public IEnumerable<TutorialInformation> Informations
        {
            get { return (IEnumerable<TutorialInformation>)GetValue(InformationsProperty); }
            set { SetValue(InformationsProperty, value); }
        }

        /// <summary>
        /// One-way bindable property whose default is TutorialStatus.None.
        /// </summary>
        public static readonly BindableProperty TutorialNofityProperty =
            BindableProperty.Create<TutorialView, Constants.TutorialStatus>(
                p => p.TutorialNofity,
                Constants.TutorialStatus.None,
                BindingMode.OneWay, null,
                (view, mOld, mNew) =>
                {

                });
        public Constants.TutorialStatus TutorialNofity
        {
            get { return (Constants.TutorialStatus)GetValue(TutorialNofityProperty); }
            set { SetValue(TutorialNofityProperty, value); }
        }
    }
}
