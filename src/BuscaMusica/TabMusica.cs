using Repertorio.ClassesAPI.MusicasAPI.LetrasBR;
using Repertorio.ClassesBanco;
using Xamarin.Forms;

namespace Repertorio.BuscaMusica
{
    /// <summary>
    /// One song in three tabs: its lyrics, its chord sheet and a metronome that keeps ticking
    /// while another tab shows.
    /// </summary>
    public class TabMusica : TabbedPage
    {
        //Construtor do Banco de música
        public TabMusica(TBMusicas musica)
        {
            Title = musica.Musica;
            Children.Add(new MusicaLetra(musica) { Title = "Letra" });
            Children.Add(new MusicaCifra(musica) { Title = "Cifra" });
            Children.Add(new MusicaMetronomo(true) { Title = "Metrônomo" });
        }

        //Construtor da Nuvem
        public TabMusica(LetrasdeMusica letraMusica)
        {
            Title = letraMusica.musicas[0].nome;
            Children.Add(new MusicaLetra(letraMusica) { Title = "Letra" });
            Children.Add(new MusicaCifra(letraMusica) { Title = "Cifra" });
            Children.Add(new MusicaMetronomo(true) { Title = "Metrônomo" });
        }
    }
}
