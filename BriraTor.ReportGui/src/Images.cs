/*
 * Loads the application's report and status icons from the Images resource folder once and exposes
 * them as static fields. The static constructor fills every field on first use of the class, and
 * any exception thrown there reaches callers wrapped in a TypeInitializationException.
 */
using System;

using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace BriraTor.ReportGui
{
    static class Images
    {
        public static BitmapImage Image086_StandardReport;
        public static BitmapImage Image084_TailoredReportPersonal;
        public static BitmapImage Image085_TailoredReportGlobal;

        public static BitmapImage Image373_StatCollection;

        public static BitmapImage Image093_Columns;
        public static BitmapImage Image092_Graph;

        public static BitmapImage Image248_Running;
        public static BitmapImage Image243_Success;
        public static BitmapImage Image244_Failed;
        public static BitmapImage Image154_ExclamationMark;

        public static BitmapImage Image_ErrorSign;


        static Images()
        {
            Image086_StandardReport = LoadImage("86.png");
            Image084_TailoredReportPersonal= LoadImage("84.png");
            Image085_TailoredReportGlobal = LoadImage("85.png");
            Image373_StatCollection = LoadImage("373.png");

            Image093_Columns = LoadImage("93.png");
            Image092_Graph = LoadImage("92.png");

            Image248_Running = LoadImage("248.png");
            Image243_Success = LoadImage("243.png");
            Image244_Failed = LoadImage("244.png");
            Image154_ExclamationMark = LoadImage("154.png");

            Image_ErrorSign = LoadImage("error_sign.bmp");
        }


        /// <summary>
        /// Builds a pack URI into the application's Images folder. OnLoad reads the whole image
        /// into memory at EndInit, and IgnoreImageCache makes each call decode a fresh copy instead
        /// of reusing WPF's cached one.
        /// </summary>
        public static BitmapImage LoadImage(string fileName)
        {
             BitmapImage image = new BitmapImage();
             image.BeginInit();
             image.CacheOption = BitmapCacheOption.OnLoad;
             image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
             image.UriSource = new Uri("pack://application:,,,/Images/" + fileName);
             image.EndInit();
             return image;
        }
    }
}
