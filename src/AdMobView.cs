/*
 * Defines a Xamarin.Forms view whose ad unit identifier is stored as a bindable property, so it
 * can be set from XAML, bound, or assigned in code. The static string fields below are shared
 * identifiers, grouped by screen and platform, that callers can assign to AdUnitId.
 */
using System.IO;
using Xamarin.Forms;

namespace Repertorio
{
    public class AdMobView : View
    {

        public string AdUnitId
        {
            get => (string)GetValue(AdUnitIdProperty);
            set => SetValue(AdUnitIdProperty, value);
        }

        /// <summary>
        /// Registered under the name AdUnitId, which must match the wrapper property above for XAML
        /// and bindings to resolve it.
        /// </summary>
        public static readonly BindableProperty AdUnitIdProperty = BindableProperty.Create(
          "AdUnitId",
          typeof(string),
          typeof(AdMobView),
          string.Empty);

        /// <summary>
        /// Android identifiers, one per screen. These are mutable public statics, so a reassignment
        /// is seen by every later reader in the process.
        /// </summary>
        public static string buscarMusicaAndroid = "<ADMOB_AD_UNIT_ID_BUSCAR_MUSICA_ANDROID>";
        public static string cifraAndroid = "<ADMOB_AD_UNIT_ID_CIFRA_ANDROID>";
        public static string letraAndroid = "<ADMOB_AD_UNIT_ID_LETRA_ANDROID>";
        public static string metronomoAndroid = "<ADMOB_AD_UNIT_ID_METRONOMO_ANDROID>";
        public static string dicionarioAndroid = "<ADMOB_AD_UNIT_ID_DICIONARIO_ANDROID>";
        public static string importarMusicaAndroid = "<ADMOB_AD_UNIT_ID_IMPORTAR_MUSICA_ANDROID>";
        public static string musicaOffLineAndroid = "<ADMOB_AD_UNIT_ID_MUSICA_OFFLINE_ANDROID>";

        public static string repertorioVerAndroid = "<ADMOB_AD_UNIT_ID_REPERTORIO_VER_ANDROID>";
        public static string repertorioEscolherAndroid = "<ADMOB_AD_UNIT_ID_REPERTORIO_ESCOLHER_ANDROID>";
        public static string repertorioImportarAndroid = "<ADMOB_AD_UNIT_ID_REPERTORIO_IMPORTAR_ANDROID>";
        public static string repertorioShareAndroid = "<ADMOB_AD_UNIT_ID_REPERTORIO_SHARE_ANDROID>";
        public static string repertorioVerMusicasAndroid = "<ADMOB_AD_UNIT_ID_REPERTORIO_VER_MUSICAS_ANDROID>";

        public static string interstitialAndroid = "<ADMOB_AD_UNIT_ID_INTERSTITIAL_ANDROID>";

        // Ios
        public static string admobIOS = "<ADMOB_AD_UNIT_ID_IOS>";
        public static string interstitialIOS = "<ADMOB_AD_UNIT_ID_INTERSTITIAL_IOS>";
    }
}
