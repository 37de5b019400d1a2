/*
 * Adds a hidden trophy image to a given grid, and on request pops it in with a scale animation,
 * then hides it again. AddPokal must run before ShowPokal, which uses the fields it sets.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace HejSvenska4
{
    public class PokalHolder
    {
        Grid pokalHolder;
        Image pokalImg;
        public PokalHolder()
        {
        }


        public void AddPokal(Grid gr)
        {
            double scale = Globals.getScale();

            pokalHolder = new Grid
            {
            };

            pokalImg = new Image
            {
                Source = ImageSource.FromResource("HejSvenska4.Interface.pokal.png"),
            };

            pokalHolder.Children.Add(pokalImg);

            gr.Children.Add(pokalHolder);

            pokalHolder.IsVisible = false;
        }

        public async void ShowPokal()
        {
            // While still hidden, the image shrinks to 0.1 so each showing grows from small.
            await pokalImg.ScaleTo(0.1, 10);

            pokalHolder.IsVisible = true;

            await pokalImg.ScaleTo(0.8, 500);
            await Task.Delay(1000);
            pokalHolder.IsVisible = false;
        }
    }
}
