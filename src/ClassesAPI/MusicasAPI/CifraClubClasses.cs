using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Repertorio.ClassesAPI.MusicasAPI
{
    /// <summary>
    /// Client of the chord sheet service: a sheet by artist and song, and the same sheet moved
    /// by a number of half steps.
    /// </summary>
    public class CifraClubClasses
    {
        /// <summary>
        /// Base address of the chord sheet service, set per installation like AdMobView's ids.
        /// </summary>
        public static string urlServico = "<URL_SERVICO_CIFRAS>";

        static readonly HttpClient cliente = new HttpClient();

        public class CifraFinalMostrar
        {
            public bool Error { get; set; }
            public string Cifra { get; set; }
            public int Tom { get; set; }
            public string Afinacao { get; set; }
            public string Capo { get; set; }
            public string Dicionario { get; set; }
            public string CifraID { get; set; }
            public string Url { get; set; }
        }

        /// <summary>
        /// Error is true when the service has no sheet for this song or can't be reached.
        /// </summary>
        public static async Task<CifraFinalMostrar> GetCifra(string artista, string musica)
        {
            return await Pegar("cifra?artista=" + Uri.EscapeDataString(artista ?? "") + "&musica=" + Uri.EscapeDataString(musica ?? ""))
                ?? new CifraFinalMostrar { Error = true };
        }

        /// <summary>
        /// tom counts half steps from the original key; Cifra is empty when there is no such key.
        /// </summary>
        public async Task<CifraFinalMostrar> MudaTomCurl(string url, string cifraId, int tom)
        {
            return await Pegar("tom?url=" + Uri.EscapeDataString(url ?? "") + "&id=" + Uri.EscapeDataString(cifraId ?? "") + "&tom=" + tom)
                ?? new CifraFinalMostrar { Cifra = string.Empty };
        }

        static async Task<CifraFinalMostrar> Pegar(string caminho)
        {
            try
            {
                var resposta = await cliente.GetAsync(urlServico.TrimEnd('/') + "/" + caminho);
                if (!resposta.IsSuccessStatusCode)
                {
                    return null;
                }
                return JsonConvert.DeserializeObject<CifraFinalMostrar>(await resposta.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }
    }
}
