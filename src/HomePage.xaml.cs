/*
 * Fades in a banner and pulses a tip icon when the page loads, and lets feature cards toggle six
 * flyouts so that at most one is open. Each card's Tag holds the index of its flyout, and
 * currentFlyout records which one is open. A separate button navigates to the bulk email page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace EmailValidatorApp
{
    public partial class HomePage : Page
    {
        /// <summary>
        /// Holds the index (0 to 5) of the open flyout, or null when none is open.
        /// </summary>
        private int? currentFlyout = null;

        public HomePage()
        {
            InitializeComponent();
            Loaded += Page_Loaded;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // New transforms are set before the storyboards begin so the animations have transform
            // objects to animate; opacity 0 hides the banner until the fade starts.
            BannerSection.RenderTransform = new TranslateTransform();
            BannerSection.Opacity = 0;
            var storyboard = (Storyboard)Resources["FadeInUp"];
            storyboard.Begin(BannerSection);

            TipIcon.RenderTransform = new ScaleTransform(1, 1);
            var pulseStoryboard = (Storyboard)Resources["PulseAnimation"];
            // Passing true makes the storyboard controllable, so it can be paused or stopped later
            // on this element.
            pulseStoryboard.Begin(TipIcon, true);
        }

        private void FeatureCard_Click(object sender, MouseButtonEventArgs e)
        {
            // The Tag must parse as an integer; "2" selects Flyout2, a non-numeric Tag throws, and
            // a number outside 0 to 5 matches no flyout, so the loop only hides any that are open.
            int cardSelected = int.Parse(((sender as Border).Tag).ToString());

            // Flyout0 through Flyout5 must all exist by name, since the cast and Visibility check
            // assume FindName found each one.
            for (int i = 0; i < 6; i++)
            {
                var currentFlyoutRef = (Grid)FindName($"Flyout{i}");
                if (i == cardSelected)
                {
                    // Clicking the card of an already open flyout closes it.
                    if (currentFlyoutRef.Visibility == Visibility.Visible)
                    {
                        AnimateHide(currentFlyoutRef);
                        currentFlyout = null;
                    }
                    else
                    {
                        AnimateShow(currentFlyoutRef);
                        currentFlyout = i;
                    }
                }
                else if (currentFlyoutRef.Visibility == Visibility.Visible)
                {
                    AnimateHide(currentFlyoutRef);
                }
            }
            // Marking the event handled stops the mouse click from bubbling to parent elements.
            e.Handled = true;
        }

        private void AnimateShow(Grid flyout)
        {
            var storyboard = (Storyboard)Resources["ShowFlyoutStoryboard"];
            storyboard.Begin(flyout);
        }

        private void AnimateHide(Grid flyout)
        {
            var storyboard = (Storyboard)Resources["HideFlyoutStoryboard"];
            storyboard.Begin(flyout);
        }

        private void GetStartedButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService?.Navigate(new BulkEmailPage());
        }
    }
}
