/*
 * Builds a screen's top bar from several parts: a back icon that pops the current part, a row of
 * point marks, an optional two-step error indicator and an optional help button. showPoints must
 * run after AddTopBar to fill the point row, and updatePoints then marks points as correct.
 * updateErrors counts wrong answers while the go-back option is on. On the second error it returns
 * false and, after a pause, sends the player back. Every size is multiplied by the scale read from
 * Globals.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace HejSvenska4
{
    public class TopBar
    {
        private Grid grGoBack;
        private Image gb0, gb1, gb2;
        public Image tipsBtn;
        public double scale;
        StackLayout pointHolder;
        Grid singlePoint;
        /// <summary>
        /// Filled by showPoints; updatePoints indexes into it counting from 1.
        /// </summary>
        List<Image> singlePoints;
        /// <summary>
        /// Wrong answers seen by this bar; nothing in this class resets it.
        /// </summary>
        int numErrors;
        public TopBar()
        {
        }

        public void AddTopBar(Grid gr)
        {
            scale = Globals.getScale();

            var tapGestureRecognizer = new TapGestureRecognizer();
            // Tapping the back icon pops the current part through the shared Globals.mp.
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                Globals.mp.PopPart();

            };

            var llContent = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgba(255, 255, 255, 70),
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(15 * scale, 10 * scale, 15 * scale, 0)
            };

            String iconImage = "";

            // On Android the back icon comes from a local file path resolved by IFileHelper; on
            // other platforms it comes from a relative path under the theme icons folder.
            if (Globals.isAndroid)
            {
                iconImage = DependencyService.Get<IFileHelper>().GetLocalFilePath("Hej4_Media/" + Globals.backIcon);
            }
            else
            {
                iconImage = "Hej4_Media/Theme_Icons/" + Globals.backIcon;
            }

            Image goBackBtn = new Image
            {
                Source = iconImage,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 70 * scale,
                WidthRequest = 70 * scale,
                Margin = new Thickness(-10 * scale, -15 * scale, 0, -15 * scale)
            };

            goBackBtn.GestureRecognizers.Add(tapGestureRecognizer);

            pointHolder = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 30 * scale,
                Padding = 0
            };

            singlePoint = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 50 * scale
            };

            Image img0 = new Image
            {
                Source = ImageSource.FromResource("HejSvenska4.Interface.poangStreck_Single.png")
            };

            Image img1 = new Image
            {
                Source = ImageSource.FromResource("HejSvenska4.Interface.poangStreck_Single_Correct.png"),
                IsVisible = false
            };

            singlePoint.Children.Add(img0);
            singlePoint.Children.Add(img0);


            // The three error images are stacked in one grid cell: gb0 is always shown, and
            // updateErrors reveals gb1 and then gb2 on top of it.
            grGoBack = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 50 * scale,
                Margin = new Thickness(5 * scale, 0, 0, 0)
            };

            gb0 = new Image
            {
                Source = ImageSource.FromResource("HejSvenska4.Interface.2fel.png"),
            };

            gb1 = new Image
            {
                Source = ImageSource.FromResource("HejSvenska4.Interface.2fel_1.png"),
                IsVisible = false
            };

            gb2 = new Image
            {
                Source = ImageSource.FromResource("HejSvenska4.Interface.2fel_2.png"),
                IsVisible = false
            };



            grGoBack.Children.Add(gb0);
            grGoBack.Children.Add(gb1);
            grGoBack.Children.Add(gb2);



            tipsBtn = new Image
            {
                Source = ImageSource.FromResource("HejSvenska4.Interface.HelpButton1.png"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 65 * scale,
                WidthRequest = 65 * scale,
                Margin = new Thickness(0, -10 * scale, -10 * scale, -10 * scale)
            };

            llContent.Children.Add(goBackBtn);
            llContent.Children.Add(pointHolder);
            // The error indicator and the help button are added only when Globals enables them.
            // tipsBtn gets no tap handler here.
            if (Globals.showGoBack)
            {
                llContent.Children.Add(grGoBack);
            }

            if (Globals.showHint)
            {
                llContent.Children.Add(tipsBtn);
            }

            gr.Children.Add(llContent);
        }

        void BackButtonClicked(object sender, EventArgs args)
        {
            Globals.mp.PopPart();
        }

        public void updatePoints(int n, int maxNum)
        {
            Globals.mp.playRightSound();
            // n is 1-based, so n = 3 sets singlePoints[2]. showPoints must already have created at
            // least n marks.
            singlePoints[n - 1].Source = ImageSource.FromResource("HejSvenska4.Interface.poangStreck_Single_Correct.png");
        }
        public void showPoints(int ant)
        {
            // Each call starts a new list but appends to pointHolder. Marks from an earlier call
            // stay on screen, but only the new ones can be updated.
            singlePoints = new List<Image>();
            for (int i = 0; i < ant; i++)
            {
                Grid gr = new Grid();

                var imgSource = ImageSource.FromResource("HejSvenska4.Interface.poangStreck_Single.png");

                Image imgPoint = new Image
                {
                    Source = imgSource,
                    Margin = new Thickness(1 * scale, 1 * scale, 0, 1 * scale),
                    Aspect = Aspect.AspectFit,
                    WidthRequest = (5 * scale)
                };

                singlePoints.Add(imgPoint);

                pointHolder.Children.Add(imgPoint);
            }
        }

        public bool updateErrors()
        {
            Globals.mp.playWrongSound();
            // With the go-back option off, every error is allowed and no count is kept.
            bool allowToContinue = true;

            if (Globals.showGoBack)
            {
                // The first error shows gb1. The second also shows gb2 and blocks continuing. A
                // third error makes the count 3, which matches no check, so it returns true and
                // triggers no send-back.
                gb1.IsVisible = true;
                numErrors++;

                if (numErrors == 2)
                {
                    gb2.IsVisible = true;

                    allowToContinue = false;

                }
                updategoBackErrors(numErrors);
            }

            return allowToContinue;
        }

        /// <summary>
        /// Because the method is async void, updateErrors does not wait for it: the caller gets
        /// false at once, and sendBackToModel runs about 1.5 seconds later.
        /// </summary>
        public async void updategoBackErrors(int n)
        {
            if (n == 2)
            {

                await Task.Delay(1500);

                Globals.mp.sendBackToModel();
            }
        }
    }
}
