/*
 * Plain data holder with three string properties.
 */
namespace HejSvenska4.Parts
{
    public class O24Page
    {
        public string Img { get; set; }
        public string Snd { get; set; }
        public string MainTxt { get; set; }
    }
}
