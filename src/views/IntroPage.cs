/*
 * Full-screen introduction with three image pages and one bullet per page. The constructor lays
 * the pages side by side in one wide strip, each with a close button and an image that fills it,
 * and adds the bullet row at the bottom. SwipeGesture moves the strip one page width at a time and
 * moves the solid bullet along. Swiping forward past the last page, or tapping a close button,
 * raises OnCloseIntro through DoCloseIntro.
 */
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class IntroPage : ContentView
    {


        /// <summary>
        /// File names of the pages; their count sets the number of pages, the strip width and the
        /// bullet count.
        /// </summary>
        private string[] _introImages = { "intro1.png", "intro2.png", "intro3.png" };

        /// <summary>
        /// Index of the visible page, ranging from 0 to the number of images minus 1.
        /// </summary>
        private int _currentIndex;
        private bool closeEnabled;
        private StackLayout slBullets;
        private AbsoluteLayout alImages;
        private TapGestureRecognizer tgr;

        public IntroPage(bool initialShow)
        {
            closeEnabled = !initialShow;
            BackgroundColor = Color.White;
            AbsoluteLayout alMain = new AbsoluteLayout();
            // This local recognizer is shared by every page's close button, so each button closes
            // the intro.
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) =>
            {
                DoCloseIntro();
            };
            slBullets = new StackLayout { Orientation = StackOrientation.Horizontal };

            alImages = new AbsoluteLayout();
            for (int f = 0; f < _introImages.Length; f++)
            {
                Image cachImgIntro = new Image()
                {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromFile(Device.OnPlatform(_introImages[f], _introImages[f], "Assets/" + _introImages[f]))
                }; 
                AbsoluteLayout.SetLayoutBounds(cachImgIntro, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(cachImgIntro, AbsoluteLayoutFlags.SizeProportional);
                ActionImage schliessen = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FATimes, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightActionClose)
                {
                    CircleSize = 47
                };
                schliessen.GestureRecognizers.Add(tgr);
                schliessen.AltText = AppResourceTexts.sprscloseintro;
                AbsoluteLayout.SetLayoutBounds(schliessen, new Rectangle(0.95, 0.03, -1, -1));
                AbsoluteLayout.SetLayoutFlags(schliessen, AbsoluteLayoutFlags.PositionProportional);

                AbsoluteLayout alImg = new AbsoluteLayout();
                // Each page is one container width wide in absolute units and as tall as the
                // parent by proportion.
                AbsoluteLayout.SetLayoutBounds(alImg, new Rectangle(0, 0, LayoutSettings.appContainerWidth, 1));
                AbsoluteLayout.SetLayoutFlags(alImg, AbsoluteLayoutFlags.HeightProportional);

                alImg.Children.Add(cachImgIntro);
                alImg.Children.Add(schliessen);
                alImages.Children.Add(alImg);

                slBullets.Children.Add(new FontAwesomeIconTextLabel
                {
                    TextColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.ActionButtonFillColor),
                    CustomFontSize = 22,
                    Text = FontAwesome.FACircle,
                    CustomFont = f == 0 ? TextLabel.FontStyle.FontAwesomeSolid :
                    TextLabel.FontStyle.FontAwesomeLight,
                });
            }
            // The strip is as wide as all pages together, for example 3 × 360 = 1080 for a
            // 360-unit container.
            AbsoluteLayout.SetLayoutBounds(alImages, new Rectangle(0, 0, LayoutSettings.appContainerWidth * _introImages.Length, 1));
            AbsoluteLayout.SetLayoutFlags(alImages, AbsoluteLayoutFlags.HeightProportional);
            alMain.Children.Add(alImages);

            for (int i = 0; i < alImages.Children.Count; i++)
            {
                // Pages are shifted by multiples of the page width, so page i starts at i × width
                // inside the strip.
                alImages.Children[i].TranslationX = LayoutSettings.appContainerWidth * i;
            }
            _currentIndex = 0;

            AbsoluteLayout.SetLayoutBounds(slBullets, new Rectangle(.5, .95, -1, -1));
            AbsoluteLayout.SetLayoutFlags(slBullets, AbsoluteLayoutFlags.PositionProportional);
            alMain.Children.Add(slBullets);

            Content = alMain;

            this.tgr = new TapGestureRecognizer();
            GestureRecognizers.Add(this.tgr);
        }
        public void SwipeGesture(bool leftToRight)
        {
            // false means a right-to-left swipe, which moves forward; true moves back.
            if (leftToRight == false) //Swipe Right to Left
            {
                //Check if this is the last item by checking if there are more items left
                if (_currentIndex < _introImages.Length - 1)
                {   //Amount to reduce from the current index´s distance from 0
                    // Moving forward from index 0 at width 360 translates the strip to −360,
                    // showing page 1. The animation takes 500 ms, or 0 when animations are
                    // disabled.
                    alImages.TranslateTo(-(_currentIndex + 1) * LayoutSettings.appContainerWidth, 0, !App.IsAnimationEnabled.Invoke()?0u:500u);
                    ((FontAwesomeIconTextLabel)slBullets.Children[_currentIndex++]).CustomFont = TextLabel.FontStyle.FontAwesomeLight;
                    ((FontAwesomeIconTextLabel)slBullets.Children[_currentIndex]).CustomFont = TextLabel.FontStyle.FontAwesomeSolid;
                }
                else
                {
                    // A forward swipe on the last page closes the intro.
                    DoCloseIntro();
                }
            }
            else //Left to right or back
            {        //Amount to reduce from the current index´s distance from 0
                // A back swipe on the first page does nothing.
                if (_currentIndex > 0)
                {
                    // The post-decrement in the next line dims the current bullet before the index
                    // moves, and then the new page's bullet becomes solid.
                    alImages.TranslateTo(-(_currentIndex - 1) * LayoutSettings.appContainerWidth, 0, !App.IsAnimationEnabled.Invoke()?0u:500u);
                    ((FontAwesomeIconTextLabel)slBullets.Children[_currentIndex--]).CustomFont = TextLabel.FontStyle.FontAwesomeLight;
                    ((FontAwesomeIconTextLabel)slBullets.Children[_currentIndex]).CustomFont = TextLabel.FontStyle.FontAwesomeSolid;
                }
            }
        }

        public delegate void CloseIntro();

        public event CloseIntro OnCloseIntro;

        /// <summary>
        /// Raises OnCloseIntro only when a handler is subscribed.
        /// </summary>
        private void DoCloseIntro()
        {
            if (OnCloseIntro != null)
                OnCloseIntro();
        }
    }
}
