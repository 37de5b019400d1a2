using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace HejSvenska4
{
    /// <summary>
    /// App-wide state that MainPage sets and the exercise screens read.
    /// </summary>
    public static class Globals
    {
        public static MainPage mp;
        public static bool isAndroid;
        public static bool showHint;
        public static bool showGoBack;
        public static string mediaUrl = "";
        public static string mainFolder = "";
        public static string backIcon = "";
        public static string partName = "";
        public static string partType = "";
        public static int mainW;
        public static int mainH;
        public static double mainDens;
        public static string mainFont = "";
        public static Color txtCol = Color.White;
        public static Color colGreen, colOrange, colRed, colGray, colBlue, colModelBack, colOvnBack, colDrag;

        static readonly Random random = new Random();

        /// <summary>
        /// The factor every size is multiplied by: 1 on a screen 400 units wide and 800 high, in
        /// proportion on others, whichever side is the tighter fit.
        /// </summary>
        public static double getScale()
        {
            double dens = mainDens > 0 ? mainDens : 1;
            double scale = Math.Min(mainW / dens / 400, mainH / dens / 800);
            return scale > 0 ? scale : 1;
        }

        /// <summary>
        /// Shuffles the list in place.
        /// </summary>
        public static void ShuffleGenericList<T>(List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }
    }
}
