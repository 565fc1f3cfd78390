/*
 * Shows a page without a navigation bar; two seconds after it appears, it pushes a TopScreen,
 * removes itself from the stack, and starts dummy ribbon stripper log insertion on a background
 * task.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WelmeBex.ViewModels;
using WelmeBex.Views.Base;
using WelmeBex.Views.Customs;

namespace WelmeBex.Views
{
  public partial class SplashScreen : ContentPage
  {
    public SplashScreen()
    {
      NavigationPage.SetHasNavigationBar(this, false);
      InitializeComponent();
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();

      Delay();
    }

    private async void Delay()
    {
      await Task.Delay(2000);
      await Navigation.PushAsync(new TopScreen(false), false);
      Navigation.RemovePage(this);

      Task.Run(async () =>
              {
                DataGraphViewModel.InsertDummyRibbonStripperLogs();
              }).ConfigureAwait(false);
    }
  }
}
