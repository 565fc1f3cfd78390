// Stand-in for Rg.Plugins.Popup (not served by any registry here): only the members that the
// shared code calls, over a real popup stack. A pushed page gets Application.Current as its
// parent and appears (OnAppearing); a removed page disappears (OnDisappearing) and loses its
// parent. As in the package, a push of an open page or a removal of a closed one returns a
// faulted task. Nothing is drawn: NavigationExtension.PopupStack shows which popups are open.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A page shown above the current page.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty HasSystemPaddingProperty = BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty = BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool HasSystemPadding
        {
            get { return (bool)GetValue(HasSystemPaddingProperty); }
            set { SetValue(HasSystemPaddingProperty, value); }
        }

        public bool CloseWhenBackgroundIsClicked
        {
            get { return (bool)GetValue(CloseWhenBackgroundIsClickedProperty); }
            set { SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        }

        /// <summary>
        /// Called when the background is clicked; returning true closes the popup.
        /// </summary>
        protected virtual bool OnBackgroundClicked()
        {
            return CloseWhenBackgroundIsClicked;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>
    /// Popup navigation on any <see cref="INavigation"/>; all of them share one stack.
    /// </summary>
    public static class NavigationExtension
    {
        static readonly List<PopupPage> popupStack = new List<PopupPage>();

        /// <summary>
        /// The open popups, the top one last.
        /// </summary>
        public static IReadOnlyList<PopupPage> PopupStack => popupStack.AsReadOnly();

        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true)
        {
            if (popupStack.Contains(page))
            {
                return Task.FromException(new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again"));
            }
            popupStack.Add(page);
            page.Parent = Application.Current;
            ((IPageController)page).SendAppearing();
            return Task.CompletedTask;
        }

        public static Task PopPopupAsync(this INavigation sender, bool animate = true)
        {
            if (popupStack.Count == 0)
            {
                return Task.FromException(new IndexOutOfRangeException("No Page in PopupStack"));
            }
            return sender.RemovePopupPageAsync(popupStack[popupStack.Count - 1], animate);
        }

        public static Task RemovePopupPageAsync(this INavigation sender, PopupPage page, bool animate = true)
        {
            if (!popupStack.Remove(page))
            {
                return Task.FromException(new InvalidOperationException("The page has not been pushed yet or has been removed already"));
            }
            ((IPageController)page).SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
