using Newtonsoft.Json;
using Repertorio.ClassesAPI.MusicasAPI.LetrasBR;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Repertorio.ClassesAPI.MusicasAPI.LyricsFreak
{
    /// <summary>
    /// Client of the lyrics service: search by excerpt and a whole song by its key.
    /// </summary>
    public class LetrasBR
    {
        /// <summary>
        /// Base address of the lyrics service, set per installation like AdMobView's ids.
        /// </summary>
        public static string urlServico = "<URL_SERVICO_LETRAS>";

        static readonly HttpClient cliente = new HttpClient();

        public async Task<RootObject> getMusicbyTrecho(string trecho)
        {
            return await Pegar<RootObject>("busca?q=" + Uri.EscapeDataString(trecho));
        }

        public async Task<LetrasdeMusica> getMusicbyFull(string musicaFull)
        {
            var letras = await Pegar<LetrasdeMusica>("musica?full=" + Uri.EscapeDataString(musicaFull));
            letras.MusicaFull = musicaFull;
            return letras;
        }

        static async Task<T> Pegar<T>(string caminho)
        {
            var resposta = await cliente.GetAsync(urlServico.TrimEnd('/') + "/" + caminho);
            resposta.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(await resposta.Content.ReadAsStringAsync());
        }
    }
}
