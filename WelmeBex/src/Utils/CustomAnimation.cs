/*
 * Runs three frame-driven view animations through Xamarin.Forms Animate. Each keeps its progress
 * in a captured local that a per-tick callback moves by a fixed step. A repeat callback then
 * decides whether another cycle of 150, 50 or 1000 ms starts. Because the step is added per tick
 * and the eased rate value is ignored, the visible speed follows how many ticks fire, not the
 * cycle length. The flashing animation never ends by itself; passing run as false aborts it by its
 * handle name.
 */
using WelmeBex.Utils;
using System;
using Xamarin.Forms;

namespace WelmeBex.Utils
{
    /// <summary>
    /// Custom animation
    /// </summary>
    public static class CustomAnimation
    {
        /// <summary>
        /// Popup animation
        /// </summary>
        /// <param name="popupView"></param>
        /// <param name="containerView"></param>
        public static void ExecutePopupAnimation(View popupView, View containerView, Action finnish)
        {
            // The scale-up from 0.8 to 1 over 100 ms is not awaited, so it runs alongside the
            // backdrop fade below.
            popupView.Scale = 0.8;
            popupView.ScaleTo(1, 100, Easing.Linear);

            double startAlpha = 0.0;
            double maxAlpha = 0.5;

            containerView.Animate("popupAnimate", rate =>
            {
                // Alpha climbs 0.05 per tick of about 10 ms and reaches roughly 0.5 after ten
                // ticks. The repeat check then ends the animation, leaving a half-transparent
                // black backdrop.
                if (startAlpha <= maxAlpha) startAlpha += 0.05;
                containerView.BackgroundColor = Color.FromRgba(0, 0, 0, startAlpha);
            }, 10, 150, Easing.Linear, (a, b) => {
                // finnish may be null; it is handed to Animate as the finished action.
                if (finnish != null) finnish();
            }, () =>
            {
                if (startAlpha < maxAlpha) return true;

                return false;
            });
        }

        /// <summary>
        /// Dropdown animation
        /// </summary>
        /// <param name="dropdownView"></param>
        public static void ExecuteDropdown(View dropdownView)
        {
            // Starts the view one full height above its resting place, so it slides down into
            // view.
            dropdownView.TranslationY = -dropdownView.Height;

            double startPosY = -dropdownView.Height;
            double maxPosY = 0;

            dropdownView.Animate("dropdownAnimate", rate =>
            {
                // Moves 5 units per tick and clamps at 0. For a height of 100 that takes 20 ticks,
                // and the repeat check stops once 0 is reached.
                startPosY += 5;
                if (startPosY >= maxPosY) startPosY = maxPosY;

                dropdownView.TranslationY = startPosY;
            }, 10, 50, Easing.Linear, (a, b) => {
                
            }, () =>
            {
                if (startPosY < maxPosY) return true;

                return false;
            });
        }

        /// <summary>
        /// Flashing animation for view
        /// </summary>
        /// <param name="view"></param>
        /// <param name="run"></param>
        public static void ExecuteFlashing(View view, bool run, double originAlpha=1.0)
        {
            // A null view is ignored without error.
            if(view != null)
            {
                if (run)
                {
                    double startAlpha = 1.0;

                    view.Animate("flashingAnimate", rate =>
                    {
                        // Opacity drops 0.1 per tick from 1.0. Once the value has gone below 0,
                        // the next tick resets it to 1.0 and it falls to 0.9 again, so the fade
                        // repeats.
                        if (startAlpha < 0)
                        {
                            startAlpha = 1.0;
                        }

                        startAlpha -= 0.1;

                        view.Opacity = startAlpha;
                    }, 10, 1000, Easing.Linear, (a, b) => {

                    }, () =>
                    {
                        // Always repeating, so the loop lasts until the run-false branch aborts
                        // the handle named flashingAnimate.
                        return true;
                    });
                }
                else
                {
                    // Opacity is restored before the abort, so the view does not keep whatever
                    // value the last tick left.
                    view.Opacity = originAlpha;

                    view.AbortAnimation("flashingAnimate");
                }
                
            }
        }
    }
}
